/*
 * Contract that every PACS viewer adapter implements: the host calls initPACSViewerControl first,
 * then loadOrder, close, closeAll, shutdown and getClientDetails on that same instance.
 */
using System;
using System.Collections.Generic;

namespace FoundationsNativeMessagingApp
{
    public abstract class PACSViewerBase
    {
        abstract public void initPACSViewerControl(Dictionary<String,Object> parameters);
        abstract public void setPACSConfig(Dictionary<String, Object> props);
        abstract public void close(String close_accession, String close_mrn);

        abstract public void closeAll();
        abstract public void shutdown();

        abstract public void loadOrder(Dictionary<String, Object> parameters);
        abstract public Dictionary<String,Object> getClientDetails();
    }
}
