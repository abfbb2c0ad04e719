using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ValtaTo.Utilities
{
    /// <summary>
    /// A UTF-8 text file's lines from the last to the first, read backwards in blocks (a closing line break makes no empty line).
    /// </summary>
    public sealed class ReverseLineReader : IEnumerable<string>, IDisposable
    {
        private const int BlockSize = 65536;
        private readonly FileStream stream;

        public ReverseLineReader(string path)
        {
            stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }

        public IEnumerator<string> GetEnumerator()
        {
            var buffer = new byte[BlockSize];
            var line = new List<byte>();
            bool atEnd = true;
            long position = stream.Length;
            while (position > 0)
            {
                int count = (int)Math.Min(BlockSize, position);
                position -= count;
                stream.Position = position;
                stream.ReadExactly(buffer, 0, count);
                for (int i = count - 1; i >= 0; i--)
                {
                    if (buffer[i] == (byte)'\n')
                    {
                        if (!atEnd || line.Count > 0)
                            yield return Decode(line);
                        line.Clear();
                    }
                    else
                        line.Add(buffer[i]);
                    atEnd = false;
                }
            }
            if (line.Count > 0)
                yield return Decode(line);
        }

        private static string Decode(List<byte> reversed)
        {
            byte[] bytes = reversed.ToArray();
            Array.Reverse(bytes);
            return Encoding.UTF8.GetString(bytes).TrimEnd('\r');
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose() => stream.Dispose();
    }
}
