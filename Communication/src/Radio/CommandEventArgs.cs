/*
 * Event data carrying one settable command string.
 */
using System;
namespace Communication.Radio
{
    public class CommandEventArgs:EventArgs
    {
        public string Command { get; set; }
    }
}
