/*
 * Snapshot request and response shapes. Taking a snapshot sends a visual unit id, note, chart SVG
 * and chart type and gets back a guid. Fetching a snapshot returns its HTML fragments, notes and
 * formatted dates, and the feed types hold lists of snapshots. Constructors set strings to empty,
 * lists to new instances and ids to -1, so a partly filled object has no null values in the
 * members they set.
 */
using System;
using System.Collections.Generic;
using ValtaTo.BusinessLayer.Utils;
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using Microsoft.AspNetCore.Mvc;
using ValtaTo.BusinessLayer;
using Newtonsoft.Json; 

namespace ValtaTo.PresentationLayer;

public class SnapshotApiDTO_SnapshotInfoForFeed: ApiDTO
{
    public List<SnapshotApiDTO_SnapshotForFeed> snapshotsForFeed { get; set; }

    public SnapshotApiDTO_SnapshotInfoForFeed()
    {
        snapshotsForFeed = new List<SnapshotApiDTO_SnapshotForFeed>();
    }
}

public class SnapshotApiDTO_SnapshotForFeed: ApiDTO
{
    public string Guid { get; set; }
    public int VisualUnitId { get; set; }
    /// <summary>
    /// VisualUnit is not set by the constructor and stays null until filled.
    /// </summary>
    public DTO_VisualUnit VisualUnit { get; set; }

    public SnapshotApiDTO_SnapshotForFeed():base()
    {
        Guid = string.Empty;
        VisualUnitId = -1;
    }
}

public class SnapshotApiDTO_SearchSnapshotsFeed : ApiDTO
{
    private string _searchText;
    public string searchText
    { 
        get { return _searchText; } 
        // A null assignment is stored as an empty string, so searchText never returns null.
        set { _searchText = value ?? string.Empty; } 
    }

    /// <summary>
    /// Holds DTO_SnapshotForFeed items, unlike SnapshotApiDTO_SnapshotInfoForFeed, whose list holds
    /// SnapshotApiDTO_SnapshotForFeed.
    /// </summary>
    public List<DTO_SnapshotForFeed> snapshotsForFeed { get; set; }

    public SnapshotApiDTO_SearchSnapshotsFeed():base()
    {
        _searchText = string.Empty;
        snapshotsForFeed = new List<DTO_SnapshotForFeed>();
    }
}
public class SnapshotApiDTO_GetSnapshot: ApiDTO
{
    public int visualUnitId { get; set; }
    public string snapshotGuid { get; set; }
    public string createdInfoAsHtml { get; set; }
    public string imageAsHtml { get; set; }
    public int notesCount { get; set; }
    public string notesAsHtml { get; set; }
    public string createdByFullName { get; set; }
    public string GetDateTimeFormattedFull { get; set; }
    public string GetDateTimeFormattedDiff { get; set; }
    public List<DTO_SnapshotNote_Details> responseSnapshotNotes { get; set; }

    public SnapshotApiDTO_GetSnapshot():base()
    {
        visualUnitId = -1;
        snapshotGuid = string.Empty;
        createdInfoAsHtml = string.Empty;
        imageAsHtml= string.Empty;
        // notesCount is kept separately from the responseSnapshotNotes list; it starts at 0 while
        // the list starts empty.
        notesCount = 0;
        notesAsHtml = string.Empty;
        responseSnapshotNotes = new List<DTO_SnapshotNote_Details>();
        createdByFullName = string.Empty;
        GetDateTimeFormattedDiff = string.Empty;
        GetDateTimeFormattedFull = string.Empty;
    }
}

public class SnapshotApiDTO_TakeSnapshot: ApiDTO
{ 
    public int visualUnitId { get; set; }
    public string note{ get; set; }
    public string chartSvg{ get; set; }
    public string chartType { get; set; }

    public SnapshotApiDTO_TakeSnapshot():base()
    {
        visualUnitId = -1;
        note= string.Empty;
        chartSvg=string.Empty;
        chartType= string.Empty;
    }
}

public class SnapshotApiDTO_TakeSnapshotResponse : ApiDTO
{
    public string snapshotGuid { get; set; }

    public SnapshotApiDTO_TakeSnapshotResponse() :base() 
    {
        snapshotGuid = string.Empty;
    }
}
