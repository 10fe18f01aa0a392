/*
 * Incremental parsers that take a TCP byte stream one received buffer at a time and each collect
 * one item: header lines up to a blank line, an exact byte count, at most a byte count, or bytes
 * up to a separator byte. Each Add call appends pieces to a segment list and running total kept in
 * the base class, and returns true once the item is complete. Bytes that arrived after the item's
 * end are copied into Excess instead of being consumed. The owner then reports the item through
 * InvokeCallback, or reports end of stream by passing null and zero.
 */
using System;
using System.Collections.Generic;

namespace CyreTro.Tcp
{
    /// <summary>
    /// Keeps finished segments in arrival order together with their summed length, so the callback
    /// gets both without counting again.
    /// </summary>
    internal abstract class Receiver
    {
        private readonly Action<IEnumerable<byte[]>, int> iCallback;
        private readonly List<byte[]> iSegments;
        private int iTotal;
        /// <summary>
        /// Stays null unless an Add found the item's end before the end of its buffer.
        /// </summary>
        private byte[] iExcess;

        protected Receiver(Action<IEnumerable<byte[]>, int> aCallback)
        {
            iCallback = aCallback;
            iSegments = new List<byte[]>();
            iTotal = 0;
        }

        public abstract Boolean Add(Byte[] aBuffer);

        /// <summary>
        /// Stores the caller's array itself, not a copy, so later changes to that array show up in
        /// the segment.
        /// </summary>
        protected void AddSegment(Byte[] aSegment)
        {
            iSegments.Add(aSegment);
            iTotal += aSegment.Length;
        }

        /// <summary>
        /// Copies only the given range, so the source buffer may be reused afterwards; iTotal grows
        /// by aCount.
        /// </summary>
        protected void AddSegment(Byte[] aBuffer, Int32 aOffset, Int32 aCount)
        {
            Byte[] segment = new Byte[aCount];
            Array.Copy(aBuffer, aOffset, segment, 0, aCount);
            iSegments.Add(segment);
            iTotal += aCount;
        }

        protected void SetExcess(Byte[] aBuffer, Int32 aOffset, Int32 aCount)
        {
            iExcess = new Byte[aCount];
            Array.Copy(aBuffer, aOffset, iExcess, 0, aCount);
        }

        public void InvokeCallback()
        {
            iCallback(iSegments, iTotal);
        }

        /// <summary>
        /// A null segment list with a zero total signals end of stream, which differs from an empty
        /// item, where a non-null list is passed.
        /// </summary>
        public void InvokeEndOfStream()
        {
            iCallback(null, 0);
        }

        public Byte[] Excess
        {
            get { return iExcess; }
        }
    }

    /// <summary>
    /// Splits input on LF into lines with any trailing CR removed, and adds each line as a segment;
    /// the first empty line ends the headers. A line cut off at a buffer boundary is held in
    /// iHeader, with iBytes as its length, and joined to the rest when its LF arrives.
    /// </summary>
    internal class ReceiverHeaders : Receiver
    {
        private const byte kCarriageReturn = 13;
        private const byte kLineFeed = 10;
        private List<Byte[]> iHeader;
        private Int32 iBytes;

        public ReceiverHeaders(Action<IEnumerable<Byte[]>, Int32> aCallback)
            : base(aCallback)
        {
            iHeader = new List<Byte[]>();
            iBytes = 0;
        }

        /// <summary>
        /// Example: "A\r\n\r\nBODY" (9 bytes) yields segment "A" from offset 0, then an empty line
        /// at offsets 3 to 4 that returns true, then the excess "BODY" from index 5.
        /// </summary>
        public override Boolean Add(Byte[] aBuffer)
        {
            int offset = 0;
            int length = aBuffer.Length;
            for (; ; )
            {
                var index = Index(aBuffer, length, offset, kLineFeed);
                // Index returns length when no LF is left at or after offset.
                if (index >= length)
                {
                    break;
                }
                var line = CreateLine(aBuffer, offset, index);
                // Skip the LF so that the next search, and any excess, start after it.
                index++;
                if (line == null)
                {
                    int excessBytes = length - index;
                    if (excessBytes > 0)
                    {
                        SetExcess(aBuffer, index, excessBytes);
                    }
                    // The blank line is consumed; whatever follows it is not part of the headers.
                    return true;
                }
                AddSegment(line);
                offset = index;
            }
            // No LF was found from the start, so the whole buffer is one partial line; it is held
            // by reference, not copied.
            if (offset == 0)
            {
                iHeader.Add(aBuffer);
                iBytes += length;
            }
            else
            {
                // Only the tail after the last LF is unfinished; it is copied out because the rest
                // of the buffer has already been split into lines.
                int remainingBytes = length - offset;
                byte[] partialHeader = new byte[remainingBytes];
                Array.Copy(aBuffer, offset, partialHeader, 0, remainingBytes);
                iHeader.Add(partialHeader);
                iBytes += remainingBytes;
            }
            return false;
        }

        /// <summary>
        /// Builds the line that ends just before the LF at aIndex by joining any held partial
        /// pieces with aBuffer[aOffset..aIndex), then clears the held pieces; returns null for an
        /// empty line, which ends the headers.
        /// </summary>
        private byte[] CreateLine(byte[] aBuffer, int aOffset, int aIndex)
        {
            int count = aIndex - aOffset;
            // A CR just before the LF in this buffer is dropped; if nothing is held and count
            // becomes 0, this was a CRLF blank line.
            if (count > 0 && aBuffer[aIndex - 1] == kCarriageReturn)
            {
                count--;
                var total = iBytes + count;
                if (total == 0)
                {
                    return null;
                }
                else
                {
                    var line = new byte[total];
                    int offset = 0;
                    if (iBytes > 0)
                    {
                        foreach (var header in iHeader)
                        {
                            Array.Copy(header, 0, line, offset, header.Length);
                            offset += header.Length;
                        }
                        iHeader.Clear();
                        iBytes = 0;
                    }
                    if (count > 0)
                    {
                        Array.Copy(aBuffer, aOffset, line, offset, count);
                    }
                    return line;
                }
            }
            else
            {
                // Here the LF is either the buffer's first byte or has no CR before it in this
                // buffer, but a CR may still end the held part from the previous buffer.
                var total = iBytes + count;
                if (total == 0)
                {
                    return null;
                }
                var line = new byte[total];
                int offset = 0;
                if (iBytes > 0)
                {
                    foreach (var header in iHeader)
                    {
                        Array.Copy(header, 0, line, offset, header.Length);
                        offset += header.Length;
                    }
                    iHeader.Clear();
                    iBytes = 0;
                }
                if (count > 0)
                {
                    Array.Copy(aBuffer, aOffset, line, offset, count);
                }
                // Example: a held "Host: x\r" (8 bytes) and a buffer that starts with LF give
                // count 0 and total 8, and return the 7-byte line "Host: x". A held lone CR gives
                // total 1 and counts as a blank line.
                if (line[total - 1] == kCarriageReturn)
                {
                    if (total == 1)
                    {
                        return null;
                    }
                    var result = new byte[total - 1];
                    Array.Copy(line, 0, result, 0, total - 1);
                    return result;
                }
                else
                {
                    return line;
                }
            }
        }

        /// <summary>
        /// Returns the position of the first aByte at or after aOffset, or aLength when there is
        /// none.
        /// </summary>
        private int Index(Byte[] aBuffer, int aLength, int aOffset, byte aByte)
        {
            int index = aOffset;
            for (; index < aLength; index++)
            {
                if (aBuffer[index] == aByte)
                {
                    break;
                }
            }
            return index;
        }
    }

    /// <summary>
    /// Completes after exactly the requested number of bytes, and splits the buffer that crosses
    /// the boundary.
    /// </summary>
    internal class ReceiverExact : Receiver
    {
        private int iRemaining;

        public ReceiverExact(Action<IEnumerable<Byte[]>, Int32> aCallback, Int32 aBytes)
            : base(aCallback)
        {
            iRemaining = aBytes;
        }

        public override bool Add(byte[] aBuffer)
        {
            // Example: with 10 remaining, a 4-byte buffer leaves 6 and returns false; a following
            // 8-byte buffer takes 6 and keeps 2 as excess.
            if (aBuffer.Length > iRemaining)
            {
                AddSegment(aBuffer, 0, iRemaining);
                SetExcess(aBuffer, iRemaining, aBuffer.Length - iRemaining);
                return true;
            }
            else
            {
                AddSegment(aBuffer);
                iRemaining -= aBuffer.Length;
                return iRemaining == 0;
            }
        }
    }

    /// <summary>
    /// Completes on the first buffer, taking up to iBytes of it and keeping the rest as excess; for
    /// example, a limit of 100 with a 150-byte buffer yields 100 bytes and 50 bytes of excess.
    /// </summary>
    internal class ReceiverAtMost : Receiver
    {
        private int iBytes;

        public ReceiverAtMost(Action<IEnumerable<Byte[]>, Int32> aCallback, Int32 aBytes)
            : base(aCallback)
        {
            iBytes = aBytes;
        }

        public override bool Add(byte[] aBuffer)
        {
            if (aBuffer.Length > iBytes)
            {
                AddSegment(aBuffer, 0, iBytes);
                SetExcess(aBuffer, iBytes, aBuffer.Length - iBytes);
            }
            else
            {
                AddSegment(aBuffer);
                iBytes -= aBuffer.Length;
            }
            return true;
        }
    }

    /// <summary>
    /// Collects bytes up to the separator byte; the separator itself goes into neither the segments
    /// nor the excess.
    /// </summary>
    internal class ReceiverUntil : Receiver
    {
        private readonly byte iSeparator;

        public ReceiverUntil(Action<IEnumerable<Byte[]>, Int32> aCallback, Byte aSeparator)
            : base(aCallback)
        {
            iSeparator = aSeparator;
        }

        public override bool Add(byte[] aBuffer)
        {
            int index = Index(aBuffer, iSeparator);
            if (index < aBuffer.Length)
            {
                // A separator at the buffer's first byte adds no empty segment.
                if (index > 0)
                {
                    AddSegment(aBuffer, 0, index);
                }
                index++;
                var excessBytes = aBuffer.Length - index;
                if (excessBytes > 0)
                {
                    SetExcess(aBuffer, index, excessBytes);
                }
                return true;
            }
            else
            {
                // No separator in this buffer, so all of it belongs to the item and is stored
                // without copying.
                AddSegment(aBuffer);
                return false;
            }
        }

        /// <summary>
        /// Returns the separator's position, or aBuffer.Length if it is absent.
        /// </summary>
        private int Index(Byte[] aBuffer, byte aByte)
        {
            int index = 0;
            foreach (var b in aBuffer)
            {
                if (b == aByte)
                {
                    break;
                }
                index++;
            }
            return index;
        }
    }
}
