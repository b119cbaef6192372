/*
 * Builds RcModelProperties from an exact, case-sensitive model name, choosing which ports count as
 * Bluetooth and whether Bluetooth chaining applies.
 */
using System.Collections.Generic;
namespace Gnss.RcModels
{
    public static class RcModelPropertiesCreator
    {
        public static RcModelProperties Create(string model)
        {
            switch (model)
            {
                case "TRIUMPH1":
                case "TRIUMPH2":
                case "TRIUMPH3":
                case "TRIUMPH4":
                case "TRIUMPH_1M":
                case "OMEGA":
                case "GISMORE":
                case "DELTA_S":
                    // Each call builds a new list, so editing one instance's BltPorts does not
                    // affect another.
                    return new RcModelProperties(model,new List<string> {"/dev/blt/a","/dev/blt/b"},true);
                case "SIGMA":
                case "ALPHA":
                    return new RcModelProperties(model, new List<string> {"/dev/ser/e"}, false);
                case "ALPHA2":
                    return new RcModelProperties(model, new List<string> {"/dev/ser/b"}, false);
                default:
                    // Every other name, including TRIUMPH_F1 and any name containing Duo or Qua,
                    // gets no Bluetooth ports and no chaining.
                    return new RcModelProperties(model, new List<string>(), false);
            }
        }
    }
}
