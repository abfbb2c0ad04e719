using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A device registered to a user.
    /// </summary>
    public class DTO_Device
    {
        public int Id { get; set; }
        public string DeviceId { get; set; }
        public int UserId { get; set; }
        public string Name { get; set; }
        public DateTime RegisteredOn { get; set; }
    }
}
