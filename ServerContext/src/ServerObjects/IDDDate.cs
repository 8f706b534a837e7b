/*
 * Converts between DateTime and the string form exchanged with the server, logging failures
 * through log4net instead of throwing them.
 */
using log4net;
using System;
using System.Globalization;
using System.Reflection;

namespace ServerContext.ServerObjects
{
    public class IDDDate
    {
        protected static ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// zz writes the signed two-digit hour offset and 00 is literal text, so UTC+2 ends in
        /// "+0200" and UTC+5:30 ends in "+0500", which drops the minutes.
        /// </summary>
        protected static string _dateFormat = "yyyy-MM-dd HH:mm:ss.fff zz00";

        private DateTime _value;

        public IDDDate(DateTime aValue)
        {
            _value = aValue;
        }

        public string iddClassName()
        {
            return GetType().Name;
        }

        /// <summary>
        /// Null input yields the current local time; unparseable input is logged and yields
        /// default(DateTime), which is DateTime.MinValue.
        /// </summary>
        public static DateTime DateFromString(string aValue)
        {
            var date = default(DateTime);
            if (aValue == null)
            {
                date = DateTime.Now;
            }
            else
            {
                try
                {
                    date = DateTime.Parse(aValue, CultureInfo.InvariantCulture);
                }
                catch (Exception e)
                {
                    logger.Error(e);
                }
            }
            return date;
        }

        public static string StringFromDate(DateTime aValue)
        {
            return StringFromDate(aValue, _dateFormat);
        }

        /// <summary>
        /// Returns null when the format string is rejected, after logging the exception.
        /// </summary>
        public static string StringFromDate(DateTime aValue, string format)
        {
            string date = null;
            try
            {
                date = aValue.ToString(format);
            }
            catch (Exception e)
            {
                logger.Error(e);
            }

            return date;
        }
    }
}
