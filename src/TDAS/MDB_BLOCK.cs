/*
 * Wraps one received block: a 52-byte header of thirteen big-endian 32-bit fields, indexed by
 * MDB_Fields, followed by big-endian 16-bit samples. TDASCommandPacketBase cuts blocks of
 * DMA_BLOCK_SIZE from the reply and reads the delim, key and dataSize fields to track progress.
 */
using System;
using System.Net;
using System.Linq;
using System.Diagnostics;
using System.Collections.Generic;

namespace RALMEDEX.DASLib.Command.TDAS
{
    class MDB_BLOCK
    {
        readonly byte[] _mdb;

        public static readonly byte[] DELIM_BYTES = { 254, 1, 253, 2 };
        /// <summary>
        /// Converted the same way as GetField, so comparing the delim field to this value tests the
        /// first four bytes against DELIM_BYTES.
        /// </summary>
        public static readonly int DELIM_PATTERN = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(DELIM_BYTES, 0));
        public static readonly string DELIM_STRING = BitConverter.ToString(DELIM_BYTES);

        public enum MDB_Fields
        {
            delim = 0,
            key = 1,
            itemSize = 2,
            dataSize = 3,
            nCrc = 4,
            flink = 5,
            next = 6,
            prev = 7,
            ptrThis = 8,
            freeList = 9,
            nInst = 10,
            nActive = 11,
            nFree = 12
        };

        public const int MDB_BLOCK_SIZE = 52;
        public const int DMA_SIZE = 1024;
        /// <summary>
        /// The 52-byte header plus DMA_SIZE data bytes.
        /// </summary>
        public const int DMA_BLOCK_SIZE = 1076;
        public const int MEM_KEY_START = 100;

        public int GetField(MDB_Fields field)
        {
            // Field n is read from byte offset 4n. nFree, at index 12, occupies bytes 48 to 51 and
            // ends the 52-byte header.
            return IPAddress.NetworkToHostOrder(BitConverter.ToInt32(_mdb, 4 * (int)field));
        }

        public MDB_BLOCK(byte[] packet)
        {
            _mdb = packet;
        }

        public bool HasData
        {
            get
            {
                return _mdb != null && GetField(MDB_Fields.dataSize) > 0;
            }
        }

        public short[] GetData()
        {
            List<short> data = new List<short>();

            // dataSize counts bytes, so a value of 1024 gives 512 samples; a read past the end of
            // the buffer throws, is traced and is skipped.
            for (int i = 0; i < GetField(MDB_Fields.dataSize) / 2; i++)
            {
                try
                {
                    short v = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(_mdb, MDB_BLOCK_SIZE + i * 2));
                    data.Add(v);
                }
                catch (Exception)
                {
                    Trace.WriteLine("failed to convert " + i);
                }
            }
            return data.ToArray();
        }
    }
}
