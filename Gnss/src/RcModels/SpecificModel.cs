/*
 * Abstract root of the receiver model hierarchy. It declares the packs and flags every model
 * supplies, and defaults to a modem and modem driver present, with no compass, levels, gyro, AGC,
 * Linux or internal radios. SpecificModelBase implements the abstract members, and the per-model
 * classes override the flags.
 */
using NetInterfaces;
using Gnss.Greis;
using System;
using System.Collections.Generic;
using System.Linq;
using Utilities;
namespace Gnss.RcModels
{
    internal abstract class SpecificModel: ISpecificModel
    {
        public virtual string Vendor => "Dravirix Gnss";
        public virtual bool HasModem => true;
        public virtual bool HasModemDriver => true;

        #region IGnssReceiver

        #region Properties

        public abstract RcModel Model { get; }
        public abstract RcModelProperties Properties { get; set; }
       
        /// <summary>
        /// This auto-property has no initializer, so it returns null unless a model overrides it,
        /// as Alpha, Alpha2 and Sigma do.
        /// </summary>
        public virtual GreisCommand[] DevicesSendPack { get; }
        public abstract GreisCommand[] ParamInfoDataPacket { get; }
        public abstract GreisCommand[] StaticInfoPacket { get; }
        public abstract IEnumerable<RcCommunInerface> CommunInerfaces { get; }
        public abstract GreisCommand[] SpectrumInitPack { get; }
        public abstract GreisCommand[] SpectrumStatisticPack { get; }
        public abstract GreisCommand[] CompassSendPack { get; }
        public abstract GreisCommand[] LevelsSendPack { get; }
        public abstract GreisCommand[] GyroSendPack { get; }
        
        /// <summary>
        /// Duo and Quattro set these flags in their constructors, and SpecificModelBase reads IsDuo
        /// before IsQuatro when choosing packs.
        /// </summary>
        public virtual bool IsMultiAnt { get; set; } = false;
        public virtual bool IsDuo{ get; set; } = false;
        public virtual bool IsQuatro { get; set; } = false;
        public virtual bool NotHasFs { get; protected set; } = false;
        public virtual bool IsSigmaPair => false;
        public virtual bool HasCompass => false;
        public virtual bool HasLevels => false;
        public virtual bool HasGyro => false;
        public virtual bool IsNewSpectrum { get; set; } = false;
        public virtual bool HasAgc => false;
        public virtual bool IsLinux { get; protected set; } = false;
       
        #endregion

        #region Methods
        public abstract GreisCommand[] GetDaisyChainOnPack(string port, string modemDriver,string term);
        public abstract GreisCommand[] GetDaisyChainOffPack(string port, string modemDriver, string term);
        public abstract GreisCommand[] EpochMessages();
        public abstract GreisCommand[] DmEpochMessages();
        public abstract void UpdateCommunInterfaces(IGreisReply[] elements);
        #endregion

        #endregion

        #region ISpectrumParser
        /// <summary>
        /// Defaults to the smallest positive float; Omega raises it to 1.0.
        /// </summary>
        public virtual float CalibMatrixCheck => float.Epsilon;
        #endregion

        public virtual char InternalGsm => '\0';

        /// <summary>
        /// With the default InternalGsm of '\0', only a '\0' driver matches.
        /// </summary>
        public virtual bool IsGsmModem(char driver)
        {
            return driver == InternalGsm;
        }
        public virtual bool IsInternalRadio(char driver)
        {
            // The default InternalRadios is empty, so this is false for every driver unless a
            // model supplies a list.
            return InternalRadios.Contains(driver);
        }

        public virtual string Board { get; set; } = string.Empty;
        public virtual string PartNumber { get; } = "Unknown";
        public virtual char[] InternalRadios { get; } = new char[0];

        
    }
}
