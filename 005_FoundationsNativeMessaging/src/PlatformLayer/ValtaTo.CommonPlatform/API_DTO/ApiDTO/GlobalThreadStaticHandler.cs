/*
 * Per-thread context values. Every backing field is ThreadStatic, so each thread sees its own copy
 * and a value set on one thread is invisible to the others. Field initializers run only on the
 * first thread that touches the type; on every other thread the fields start at their defaults.
 * The getters still return -1 for a zero run id, "oldengine" for an empty engine type and a new
 * list for a null palette list.
 */
using System;
using System.Collections.Generic;

namespace ValtaTo.CommonPlatform
{
    public class GlobalThreadStaticHandler
    {
        [ThreadStatic]
        public static bool threadStaticForceLog;
        /// <summary>
        /// An instance property over a static field, so all instances on one thread read and write
        /// the same value.
        /// </summary>
        public bool ThreadStaticForceLog
        {
            get
            {
                return threadStaticForceLog;
            }
            set
            {
                threadStaticForceLog = value;
            }
        }
        [ThreadStatic]
        public static int threadStaticRunId = -1;
        public int ThreadStaticRunId
        {
            get
            {
                // A stored 0 is rewritten to -1 on read: setting 0 and then reading gives -1.
                if(threadStaticRunId == 0)
                {
                    threadStaticRunId = -1;
                }
                return threadStaticRunId;
            }
            set
            {
                threadStaticRunId = value;
            }
        }

        [ThreadStatic]
        public static string engineType;

        public static string EngineType
        {
            get
            {
                return string.IsNullOrEmpty(engineType) ? "oldengine" : engineType;
            }
            set
            {
                // Null or empty input is stored as "oldengine", so the getter never sees an empty
                // value set through this property.
                engineType = string.IsNullOrEmpty(value) ? "oldengine" : value;
            }
        }

        [ThreadStatic]
        private static object _userContext = null;
        public static object userContext
        {
            get { return _userContext; }
            set
            {
                _userContext = value;
            }
        }

        [ThreadStatic]
        private static System.Collections.Generic.List<bool> _displayInPaletteVal = new System.Collections.Generic.List<bool>();

        public static System.Collections.Generic.List<bool> DisplayInPaletteVal
        {
            // Creates the list lazily on threads where the initializer did not run, and after null
            // is assigned.
            get { return _displayInPaletteVal ?? (_displayInPaletteVal = new System.Collections.Generic.List<bool>()); }
            set { _displayInPaletteVal = value; }
        }

        [ThreadStatic]
        private static System.Net.IPAddress _IpAddress = null;
        public static System.Net.IPAddress RemoteClientIpAddress
        {
            get => _IpAddress;
            set => _IpAddress = value;
        }

        /// <summary>
        /// Starts empty only on the thread that ran the initializer; on other threads it is null,
        /// and the getter does not replace it.
        /// </summary>
        [ThreadStatic]
        private static String _UserAuthToken = String.Empty;
        public static String UserAuthToken
        {
            get => _UserAuthToken;
            set => _UserAuthToken = value;
        }
    }
}
