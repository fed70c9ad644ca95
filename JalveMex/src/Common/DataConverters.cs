/*
 * Converts power percentages from 0 to 100 into a 0 to 255 device scale and back through a lookup
 * table the constructor builds. Frequency conversion uses a second table of the same shape with
 * its own reverse scan. GetInstance creates one shared instance on first use and returns it
 * afterwards. The constructor is public as well, so any separately created instance builds its own
 * tables.
 */
using System;
using System.Collections.Generic;

namespace JalveMex.Common
{
    public class DataConverters
    {
        /// <summary>
        /// Key is the percentage 0 to 100 and value is Math.Round(p * 255 / 100.0), which rounds
        /// halves to even: 50 gives 127.5, stored as 128, and 100 gives 255.
        /// </summary>
        Dictionary<ushort, ushort> dicPowerTable = new Dictionary<ushort, ushort>();
        Dictionary<ushort, ushort> dicFrequencyTable = new Dictionary<ushort, ushort>();

        private static DataConverters instance;


        public DataConverters()
        {
            Init();
        }

        public static DataConverters GetInstance()
        {
            if (instance == null)
            {
                instance = new DataConverters();
            }

            return instance;
        }
        private void Init()
        {
            for (ushort i = 0; i <= 100; i++)
            {
                ushort j = (ushort)Math.Round(i * 255 / 100.0);
                dicPowerTable.Add(i, j);
            }
        }

        #region 功率转换
        /// <summary>
        /// Only keys 0 to 100 exist, so any other input throws KeyNotFoundException.
        /// </summary>
        public ushort PowerInputToValue(ushort value)
        {
            return dicPowerTable[value];
        }
        /// <summary>
        /// Scans the entries in the order Init added them, from key 0 upward, and returns the key
        /// whose value equals the input, or else the key just below the first value that exceeds
        /// it: 4 falls between 3 (key 1) and 5 (key 2), so it returns 1. An input above 255 never
        /// stops the scan and returns 0.
        /// </summary>
        public ushort PowerValueToInput(ushort value)
        {
            ushort result = 0;
            foreach (KeyValuePair<ushort, ushort> pair in dicPowerTable)
            {
                if (pair.Value == value)
                {
                    result = pair.Key;
                    break;
                }
                else if (pair.Value > value)
                {
                    result = (ushort)(pair.Key - 1);
                    break;
                }
            }
            return result;
        }
        #endregion

        #region 频率转换

        public ushort FrequencyInputToValue(ushort value)
        {
            return dicFrequencyTable[value];
        }

        /// <summary>
        /// Returns the key of the first entry whose value equals or is below the input, in the
        /// table's enumeration order, and returns 0 when no entry qualifies or the table is empty.
        /// </summary>
        public ushort FrequencyValueToInput(ushort value)
        {
            ushort result = 0;
            foreach (KeyValuePair<ushort, ushort> pair in dicFrequencyTable)
            {
                if (value == pair.Value)
                {
                    result = pair.Key;
                    break;
                }
                else if (value > pair.Value)
                {
                    result = pair.Key;
                    break;
                }
            }
            return result;
        }
        #endregion

    }
}
