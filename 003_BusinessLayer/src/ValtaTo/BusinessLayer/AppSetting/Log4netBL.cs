using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace ValtaTo.BusinessLayer
{
    /// <summary>
    /// Reads and writes the log4net settings and pages through the trace log from its end.
    /// </summary>
    public class Log4netBL
    {
        // Cached line counts: filePath → (lineCount, lastWriteUtc)
        private static readonly ConcurrentDictionary<string, (long LineCount, DateTime LastWriteUtc)> _lineCountCache = new();

        private const int DEFAULT_LINES_PER_PAGE = 500;
        private const int MAX_LINES_PER_PAGE = 1000;

        public static Log4netDTO_Log4netConfig SaveLog4netConfiguration(Log4netDTO_Log4netConfig config)
        {
            LogConfiguration logging = new LogConfiguration
            {
                TracerLog = config.TracerLog,
                MaximumFileSize = config.MaximumFileSize + "MB",
                DeleteLogDays = config.DeleteLogDays,
                Delimiter = config.Delimiter
            };

            var configJson = JsonConvert.SerializeObject(logging);
            // The setting is saved before the log4net config is built, so it persists even when
            // building fails and the exception below is thrown.
            AppSettingBL.CheckAndUpdateAppSetting("Log4netConfiguration", configJson);

            string logConfig = LogConfiguration.BuildLog4NetConfig(logging);

            if (!string.IsNullOrEmpty(logConfig))
            {
                TracerHelper.ReInitializeLogConfig(logConfig, logging, true);
                return config;
            }
            else
            {
                throw new FoundationsException("Something went wrong", "Not right", false);
            }
        }

        public static Log4netDTO_Log4netConfig GetLog4netConfiguration()
        {
            var Log4netConfiguration = (string)AppSettingBL.GetAppSettingValue("Log4netConfiguration", "",true);
            LogConfiguration logging = JsonConvert.DeserializeObject<LogConfiguration>(Log4netConfiguration);

            Log4netDTO_Log4netConfig dtoConfig = new Log4netDTO_Log4netConfig();

            // If reading the fields fails, the error is traced and the DTO is returned with only
            // the fields set so far.
            try
            {
            dtoConfig.TracerLog = logging.TracerLog;
            dtoConfig.MaximumFileSize = logging.MaximumFileSize.Replace("MB", "");
            dtoConfig.DeleteLogDays = logging.DeleteLogDays;
            dtoConfig.Delimiter = logging.Delimiter;
            }
            catch(Exception ex)
            {
                Trace.TraceError("Failed to parse Log4net configuration: " + ex);
            }

            return dtoConfig;

        }

        /// <summary>
        /// Retrieves log file content with pagination support from the end of the file (tail behavior).
        /// Offset=0 returns the most recent lines; increasing offset goes further back in time.
        /// </summary>
        /// <param name="logfiletype">Type of log file to read</param>
        /// <param name="lines">Number of lines to retrieve (default: 500, max: 1000)</param>
        /// <param name="offset">Offset from end of file in lines (0 = tail, >0 = further back)</param>
        /// <returns>Response DTO containing log data</returns>
        public static Log4netDTO_LogDataResponse GetLogFileData(string logfiletype, int lines = DEFAULT_LINES_PER_PAGE, long offset = 0)
        {
            // Every early return carries empty lines and an explanatory Message rather than
            // throwing.
            var response = new Log4netDTO_LogDataResponse
            {
                Lines = Array.Empty<string>(),
                TotalLines = 0,
                ReturnedLines = 0,
                CurrentOffset = 0,
                HasMoreLines = false,
                LogFileType = logfiletype,
                Message = "Unknown error"
            };

            var configData = AppSettingBL.GetLog4netConfigurations();
            string filePath = GetFilePath(configData, logfiletype);

            if (string.IsNullOrEmpty(filePath))
            {
                response.Message = "Invalid log file path in configuration.";
                return response;
            }

            if (!File.Exists(filePath))
            {
                // Only the file name is shown, not its directory.
                response.Message = $"Log file not found at: {Path.GetFileName(filePath)}";
                return response;
            }

            // Example: 0 becomes 1, 5000 becomes 1000, and a negative offset becomes 0.
            lines = Math.Clamp(lines, 1, MAX_LINES_PER_PAGE);
            offset = Math.Max(0, offset);

            try
            {
                // Get total line count (with caching)
                long totalLines = GetCachedLineCount(filePath);

                // An empty file returns before any reverse read.
                if (totalLines == 0)
                {
                    response.Message = "Log file is empty.";
                    return response;
                }

                // Calculate and read lines from the END of the file backwards
                // offset 0 = tail (most recent), offset N = skip N lines from end then read
                var linesList = ReadLinesFromEnd(filePath, lines, offset);

                response.Lines = linesList.ToArray();
                response.TotalLines = totalLines;
                response.ReturnedLines = linesList.Count;
                // Next offset to request. Example: 1200 lines, offset 1000, 500 requested returns
                // 200; the next offset is 1200, so HasMoreLines is false.
                response.CurrentOffset = offset + linesList.Count;
                response.HasMoreLines = (offset + linesList.Count) < totalLines;
                response.Message = "Success";

                return response;
            }
            catch (UnauthorizedAccessException uaex)
            {
                response.Message = $"Access denied: {uaex.Message}";
                return response;
            }
            catch (IOException ioex)
            {
                response.Message = $"IO error: {ioex.Message}";
                return response;
            }
            catch (Exception ex)
            {
                response.Message = $"Error: {ex.GetType().Name} - {ex.Message}";
                return response;
            }
        }

        /// <summary>
        /// Gets the line count for a file, using a cache to avoid repeated scans.
        /// Cache is invalidated when the file's last modified timestamp changes.
        /// </summary>
        private static long GetCachedLineCount(string filePath)
        {
            var currentWriteUtc = File.GetLastWriteTimeUtc(filePath);

            if (_lineCountCache.TryGetValue(filePath, out var cached)
                && cached.LastWriteUtc == currentWriteUtc)
            {
                return cached.LineCount;
            }

            // Count lines by scanning the file once
            long lineCount = CountLinesInFile(filePath);

            _lineCountCache[filePath] = (lineCount, currentWriteUtc);
            return lineCount;
        }

        /// <summary>
        /// Counts total lines in a file by reading through it once.
        /// </summary>
        private static long CountLinesInFile(string filePath)
        {
            long count = 0;
            // FileShare.ReadWrite allows counting while the logger still has the file open for
            // writing.
            using var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            using var streamReader = new StreamReader(fileStream, Encoding.UTF8, true, 65536);
            while (streamReader.ReadLine() != null)
            {
                count++;
            }
            return count;
        }

        /// <summary>
        /// Reads lines from the end of a file efficiently using ReverseLineReader.
        /// Skips 'offset' lines from the end, then reads up to 'linesToRead' lines.
        /// Returns lines newest first.
        /// </summary>
        private static List<string> ReadLinesFromEnd(string filePath, int linesToRead, long offset)
        {
            // Cast offset to int (Skip uses int for its count)
            int skipCount = (int)Math.Min(offset, int.MaxValue);

            using var reader = new ReverseLineReader(filePath);

            // ReverseLineReader returns lines from end backwards:
            // Line 1 = last line, Line 2 = second to last, etc.
            // We Skip 'offset' to bypass already-viewed lines, then Take 'linesToRead'.
            return reader.Skip(skipCount).Take(linesToRead).ToList();
        }

        /// <summary>
        /// Gets the log file path based on the specified file type.
        /// </summary>
        /// <param name="configData">Log4net configuration containing file paths</param>
        /// <param name="logfiletype">Log file type</param>
        /// <returns>Full file path to the requested log file</returns>
        private static string GetFilePath(LogConfiguration configData, string logfiletype)
        {
            // Every type, known or not, currently resolves to the trace log.
            switch (logfiletype.ToLower())
            {
                case "trace":
                    return configData.TracerLog;
                default:
                    return configData.TracerLog;
            }
        }
    }
}
