/*
 * Event payload pairing two LoggerDataInfo values, an old one and a new one, each held by a plain
 * get/set property.
 */
using System;

namespace AlriRex
{
    public class StatisticDataArgs : EventArgs
    {
        private LoggerDataInfo _olddata;
        private LoggerDataInfo _newdata;

        public LoggerDataInfo oldData
        {
            get
            {
                return _olddata;
            }
          set
          {
                _olddata = value;
          }

        }

        public LoggerDataInfo newData
        {
            get
            {
                return _newdata;
            }
          set
          {
                _newdata = value;
          }

        }

        /// <summary>
        /// The empty constructor leaves both values at their default, so callers set oldData and
        /// newData afterwards.
        /// </summary>
        public StatisticDataArgs()
        {

        }
    }
}
