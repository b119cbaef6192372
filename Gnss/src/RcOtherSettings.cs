/*
 * Holds a list of connection UUIDs, null until assigned.
 */
using System.Collections.Generic;
using Utilities;

namespace Gnss
{
    public class RcOtherSettings
    {
        private List<UUID> _connection;
        public List<UUID> Connection { get { return _connection; } set { _connection = value; } }
    }
}
