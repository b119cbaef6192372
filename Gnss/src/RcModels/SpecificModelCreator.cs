/*
 * Maps a receiver model name to its model class after building the matching RcModelProperties.
 * Names containing Duo or Qua in any case are handled first. Other names must match a listed name
 * exactly and case-sensitively, and anything else gets a plain SpecificModelBase.
 */
using Gnss.RcModels;
using NetInterfaces;
using System;

namespace Gnss.RcModels
{
    static class SpecificModelCreator
    {
        public static SpecificModelBase Create(string model)
        {
            // Properties are built from the full name, so Duo and Quattro models get the
            // no-Bluetooth-port properties of an unlisted name.
            var properties = RcModelPropertiesCreator.Create(model);

            // The model must not be null, since ToUpper is called on it. The Duo test comes first,
            // so a name containing both DUO and QUA becomes a Duo receiver.
            if (model.ToUpper().Contains("Duo".ToUpper()))
            {
                return new DuoGnssReceiver(properties);
            }
            else if (model.ToUpper().Contains("Qua".ToUpper()))
            {
                return new QuattroGnssReceiver(properties);
            }
            // Example: TRIUMPH1 gets Triumph1GnssReceiver, but triumph1 in lower case falls
            // through to the default.
            switch (model)
            {
                case "TRIUMPH1":
                    return new Triumph1GnssReceiver(properties);
                case "TRIUMPH2":
                    return new Triumph2GnssReceiver(properties);
                case "TRIUMPH4":
                    return new Triumph4GnssReceiver(properties);
                case "TRIUMPH_1M":
                    return new Triumph1MGnssReceiver(properties);
                case "SIGMA":
                    return new SigmaGnssReceiver(properties);
                case "JLINK":
                    return new JLinkGnssReceiver(properties);
                case "ALPHA":
                    return new AlphaGnssReceiver(properties);
                case "ALPHA2":
                    return new Alpha2GnssReceiver(properties);
                case "GISMORE":
                    return new GisMoreGnssReceiver(properties);
                case "DELTA":
                    return new DeltaGnssReceiver(properties);
                case "DELTA_S":
                    return new DeltaSGnssReceiver(properties);
                case "TR_VS":
                    return new TrVsGnssReceiver(properties);
                // TR_LS and TR_LS2 both map to the same class.
                case "TR_LS":
                case "TR_LS2":
                    return new TrLsGnssReceiver(properties);
                case "TR_NT":
                    return new TrNtGnssReceiver(properties);
                case "OEM":
                    return new OemGnssReceiver(properties);
                case "TRIUMPH3":
                    return new Triumph3GnssReceiver(properties);
                case "TRE_3L":
                    return new Tre3_LReceiver(properties);
                case "TRE_3S":
                    return new Tre3_SReceiver(properties);
                case "TR_SL4":
                    return new Tr_SL4Receiver(properties);
                case "TR_LS4":
                    return new TrLs4GnssReceiver(properties);
                case "OMEGA":
                    return new OmegaGnssReceiver(properties);
                case "TR_3S":
                    return new Tr3_SReceiver(properties);
                case "TR_2S":
                    return new Tr2_SReceiver(properties);
                // This includes TRIUMPH_F1, which RcModelProperties still gives modem and driver
                // settings by name.
                default:
                    return new SpecificModelBase(properties);
            }
        }
    }
}
