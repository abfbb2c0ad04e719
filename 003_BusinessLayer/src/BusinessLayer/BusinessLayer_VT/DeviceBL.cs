/*
 * Device registration, deregistration and lookup by device id are passed straight to DeviceDAL,
 * and its results are returned as they are. Initialize reports any failure through ErrorHandler
 * instead of throwing, while the other three methods rethrow exceptions unchanged to their
 * callers.
 */
using System;
using ValtaTo.DataTransferObjects;
using ValtaTo.DataLayer;
using ValtaTo.Utilities;

namespace ValtaTo.BusinessLayer
{
    public class DeviceBL
    {
        public static void Initialize()
        {
            try
            {
                DeviceDAL.Initialize();

            }
            catch (Exception ex)
            {
                // The exception is reported here and goes no further, so the caller of Initialize
                // carries on even when setup failed.
                ErrorHandler.AppHandleError(ex, "Device Init failed", "", "");
            }

        }
        public static bool RegisterDevice(DTO_Device device)
        {
            try
            {
                return DeviceDAL.RegisterDevice(device);
                
            }
            catch(Exception)
            {
                // A bare throw keeps the original stack trace, and this catch adds no handling of
                // its own.
                throw;
            }

        }
        public static bool DeregisterDevice(string deviceId, int userId)
        {
            try
            {
                return DeviceDAL.DeregisterDevice(deviceId, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public static DTO_Device GetDeviceByDeviceId(string deviceId)
        {
            try
            {
               return DeviceDAL.GetDeviceByDeviceId(deviceId);
            }
            catch (Exception)
            {
                throw;
            }


        }
    }
}
