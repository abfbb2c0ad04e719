using System;
using System.Collections.Generic;
using System.Linq;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// The devices registered to users (Devices).
    /// </summary>
    public class DeviceDAL : BaseDAL
    {
        public static void Initialize()
        {
            SchemaInitHelper.check_create_table("Devices", @"CREATE TABLE [Devices] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [DeviceId] NVARCHAR(256) NOT NULL,
                [UserId] INT NOT NULL,
                [Name] NVARCHAR(256) NULL,
                [RegisteredOn] DATETIME NOT NULL)");
        }

        /// <summary>
        /// Registers the device to its user; a device already registered moves to the new user.
        /// </summary>
        public static bool RegisterDevice(DTO_Device device)
        {
            var parameters = new Dictionary<string, object>
            {
                { "deviceId", device.DeviceId }, { "userId", device.UserId }, { "name", device.Name }, { "registeredOn", DateTime.Now }
            };
            if (Execute("UPDATE [Devices] SET [UserId] = @userId, [Name] = @name, [RegisteredOn] = @registeredOn WHERE [DeviceId] = @deviceId", parameters) > 0)
                return true;
            return Execute("INSERT INTO [Devices] ([DeviceId], [UserId], [Name], [RegisteredOn]) VALUES (@deviceId, @userId, @name, @registeredOn)", parameters) > 0;
        }

        public static bool IsDeviceRegisteredToUser(string deviceId, int userId)
        {
            return Query<int>("SELECT COUNT(*) FROM [Devices] WHERE [DeviceId] = @deviceId AND [UserId] = @userId",
                new Dictionary<string, object> { { "deviceId", deviceId }, { "userId", userId } }).First() > 0;
        }

        /// <summary>
        /// Removes the device's registration to the user; false when it isn't registered to that user.
        /// </summary>
        public static bool DeregisterDevice(string deviceId, int userId)
        {
            return Execute("DELETE FROM [Devices] WHERE [DeviceId] = @deviceId AND [UserId] = @userId",
                new Dictionary<string, object> { { "deviceId", deviceId }, { "userId", userId } }) > 0;
        }

        public static DTO_Device GetDeviceByDeviceId(string deviceId)
        {
            return Query<DTO_Device>("SELECT [Id], [DeviceId], [UserId], [Name], [RegisteredOn] FROM [Devices] WHERE [DeviceId] = @deviceId",
                new Dictionary<string, object> { { "deviceId", deviceId } }).FirstOrDefault();
        }
    }
}
