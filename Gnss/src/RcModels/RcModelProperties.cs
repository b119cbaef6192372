/*
 * Per-model settings keyed by the model name: the Bluetooth port list and chain flag given at
 * construction, plus modem and driver defaults chosen by exact, case-sensitive name comparison.
 * These are separate from the receiver classes' own HasModem overrides. A name outside the listed
 * ones gets no modem, no daisy chain, modem driver 'c', all four drivers and pair driver 'd'.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace Gnss.RcModels
{
    public class RcModelProperties
    {
        public string Name { get; private set; }
        public List<string> BltPorts { get; set; }
        public bool IsBltChain { get; private set; }

        public RcModelProperties(string name,List<string> bltPorts, bool isBltChain)
        {
            Name = name;
            BltPorts = bltPorts;
            IsBltChain = isBltChain;
        }
        /// <summary>
        /// This is an exact match against the list, so an empty list, which
        /// RcModelPropertiesCreator gives unlisted models, makes every port non-Bluetooth.
        /// </summary>
        public bool IsBltPort(string termPort) => BltPorts.Contains(termPort);        
        /// <summary>
        /// This is a substring test, so any port name containing Constants.UsbPort counts.
        /// </summary>
        public bool IsUsbPort(string termPort) => termPort.Contains(Constants.UsbPort);
        public bool HasModem => Name == "TRIUMPH1" || Name == "TRIUMPH2" || Name == "SIGMA" || Name == "TRIUMPH_1M" || Name == "TRIUMPH_F1";
        /// <summary>
        /// The same names as HasModem, minus TRIUMPH2.
        /// </summary>
        public bool DaisyChain => Name == "TRIUMPH1" || Name == "SIGMA" || Name == "TRIUMPH_1M" || Name == "TRIUMPH_F1";
        public char DefaultModemDriver
        {
            get
            {
                if (Name == "TRIUMPH_F1" || Name == "OMEGA" || Name == "TRIUMPH3")
                {
                    return 'a';
                }
                else if (Name == "SIGMA" || Name == "TRIUMPH2")
                {
                    return 'b';
                }
                return 'c';
            }
        }
        /// <summary>
        /// Each read returns a new array.
        /// </summary>
        public char[] AvailModemDrivers
        {
            get
            {
                if (Name == "TRIUMPH_F1")
                {
                    return new[] { 'a' };
                }
                else if (Name == "TRIUMPH2")
                {
                    return new[] { 'a', 'b' };
                }
                return new[] { 'a', 'b', 'c', 'd' };
            } 
        }
        public char DefaultPairDriver
        {
            get
            {
                if (Name == "TRIUMPH_F1")
                {
                    return 'a';
                }
                else if (Name == "TRIUMPH2" || Name == "TRIUMPH3")
                {
                    return 'b';
                }
                return 'd';
            }
        }
    }
}
