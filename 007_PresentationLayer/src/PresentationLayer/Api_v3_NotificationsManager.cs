/*
 * Notification payloads: NotificationApiDTO mirrors one stored notification with its delivery and
 * read flags, and NotificationApiDTO_Update adds nothing to ApiDTO_Bool.
 */
using System;
using ValtaTo.BusinessLayer.Utils;
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using Microsoft.AspNetCore.Mvc;
using ValtaTo.BusinessLayer;

namespace ValtaTo.PresentationLayer;

public class NotificationApiDTO : ApiDTO
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public string TargetText { get; set; }
    public string Subject { get; set; }
    public bool DeliveredToUser { get; set; }
    public bool ReadByUser { get; set; }
    public DateTime CreatedOn { get; set; }
    public int TemplateUsed { get; set; }
    public NotificationApiDTO()
    {
    }
}

public class NotificationApiDTO_Update : ApiDTO_Bool
{
    public NotificationApiDTO_Update() : base() { }
}
