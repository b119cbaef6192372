/*
 * Interprets compass progress: passing 50 percent without data collected, or reaching 100 without
 * the check passing, is an error, and completion needs both 100 and a passed check. Example:
 * Progress 60 with IsCollected false is an error.
 */
using System;
using System.Windows;
using Gnss;
using Gnss.Greis;

namespace Gnss.Calib
{
    public class CalibCompassProgress : CalibDeviceProgress
    {
        public bool IsCollected { get; set; }
        public bool IsChecked { get; set; }
        public float Progress { get; set; }

        public override bool IsError
        {
            get { return (Progress >= 50 && !IsCollected) || (Progress == 100 && !IsChecked); }
        }

        public override bool IsCompleted
        {
            get { return Progress == 100 && IsChecked; }
        }
    }
}
