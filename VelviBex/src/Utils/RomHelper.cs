/*
 * Classifies ROM objects by the class number and protocol name in their standard properties, using
 * the ranges and gateway class ids from Consts. The RFM and battery checks look at class ranges,
 * with the battery check also requiring the RFM2 protocol. The registrable and gateway checks
 * switch on the protocol string, comparing it to VEProtocol names. Only VEIsGateway accepts null;
 * the other methods dereference their argument directly.
 */
using System.IO.Compression;
using System.Windows;
using WELLERO.Model;
using VelviBex.Utils;
using VelviBex.Model;
using System.ServiceProcess;
using LEL.Localization;

namespace VelviBex.Utils
{
    public static class RomHelper
    {
        public static bool VEIsRFM(IRomObject ve)
        {
            // No protocol check: any class from 4 to 255 counts, except 99.
            return ve.StandardROMObjectProperties.Class >= Consts.RFMVEMinTypeNumber
                && ve.StandardROMObjectProperties.Class <= Consts.RFMVEMaxTypeNumber
                && ve.StandardROMObjectProperties.Class != 99;
        }
        public static bool VEIsUsingBattery(IRomObject ve)
        {
            // The battery range 4 to 127 is the lower half of the RFM range, and only RFM2 objects
            // qualify.
            return ve.StandardROMObjectProperties.Protocol == VEProtocol.RFM2.ToString()
                && ve.StandardROMObjectProperties.Class >= Consts.RFMVEMinTypeNumber
                && ve.StandardROMObjectProperties.Class <= Consts.RFMVEWithBatteryMaxTypeNumber;
        }
        public static bool VEIsRegistrable(IRomObject ve)
        {
            // Each protocol has its own rule; RFM2 reuses the 4 to 255 range, and any other
            // protocol name returns false.
            if (ve.StandardROMObjectProperties.Protocol == VEProtocol.RFM2.ToString())
            {
                return ve.StandardROMObjectProperties.Class >= Consts.RFMVEMinTypeNumber &&
                       ve.StandardROMObjectProperties.Class <= Consts.RFMVEMaxTypeNumber;
            }
            if (ve.StandardROMObjectProperties.Protocol == VEProtocol.EnOcean.ToString())
            {
                // Any EnOcean class except the EnOcean gateway class 600 counts as registrable.
                return ve.StandardROMObjectProperties.Class != Consts.ENOCEAN_USB_GATEWAY_CLASS_ID;
            }
            if (ve.StandardROMObjectProperties.Protocol == VEProtocol.HHARM.ToString())
            {
                // Every HHARM object is registrable, whatever its class.
                return true;
            }
            return false;
        }
        
        public static bool VEIsFromStandardRange(IRomObject ve)
        {
            // True for 4 to 255 or 512 and above; for example, class 257 (RoomTypeNumber) or 2
            // returns false.
            if (ve.StandardROMObjectProperties.Class >= Consts.RFMVEMinTypeNumber
                && ve.StandardROMObjectProperties.Class <= Consts.RFMVEMaxTypeNumber)
                return true;
            if (ve.StandardROMObjectProperties.Class >= Consts.StandardVEMinTypeNumber)
                return true;
            return false;
        }

        /// <summary>
        /// Same ranges as the IRomObject overload, applied to a key's class.
        /// </summary>
        public static bool VEIsFromStandardRange(VectorElementsManager.Key key)
        {
            if (key.Class >= Consts.RFMVEMinTypeNumber && key.Class <= Consts.RFMVEMaxTypeNumber)
                return true;
            if (key.Class >= Consts.StandardVEMinTypeNumber)
                return true;
            return false;
        }

        public static bool VEIsGateway(IRomObject ve)
        {
            if (ve == null)
                return false;
            // Gateway class ids differ per protocol: RFM2 uses 752, EnOcean 600, HHARM 11 or 12,
            // and IP 512, which is also the system-element class.
            if (ve.StandardROMObjectProperties.Protocol == VEProtocol.RFM2.ToString())
            {
                return ve.StandardROMObjectProperties.Class == Consts.BRINOTIA_USB_GATEWAY_CLASS_ID;
            }
            if (ve.StandardROMObjectProperties.Protocol == VEProtocol.EnOcean.ToString())
            {
                return ve.StandardROMObjectProperties.Class == Consts.ENOCEAN_USB_GATEWAY_CLASS_ID;
            }
            if (ve.StandardROMObjectProperties.Protocol == VEProtocol.HHARM.ToString())
            {
                return ve.StandardROMObjectProperties.Class == Consts.ZWIR_ETH_GATEWAY_CLASS_ID || ve.StandardROMObjectProperties.Class == Consts.ZWIR_USB_GATEWAY_CLASS_ID;
            }
            if (ve.StandardROMObjectProperties.Protocol == VEProtocol.IP.ToString())
            {
                return ve.StandardROMObjectProperties.Class == Consts.SYSTEM_ELEMENT_CLASS_ID;
            }
            return false;
        }

        public static bool VEIsSystemObject(IRomObject ve)
        {
            // Same test as VEIsGateway's IP branch; this overload compares the protocol by its
            // string name.
            return ve.StandardROMObjectProperties.Protocol == VEProtocol.IP.ToString()
                && ve.StandardROMObjectProperties.Class == Consts.SYSTEM_ELEMENT_CLASS_ID;
        }

        public static bool VEIsSystemObject(VEProperties ve)
        {
            // This overload compares the enum directly, with no string conversion.
            return ve.Protocol == VEProtocol.IP
                && ve.Class == Consts.SYSTEM_ELEMENT_CLASS_ID;
        }
    }
}
