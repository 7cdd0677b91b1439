using System;
using System.Windows.Forms;
using calvivelCommonLib;

namespace galneTra
{
    public partial class VMCdataFile
    {
        private UInt16 AdjustProd(UInt16 dose, int deltaP, Byte percentStep)
        {
            int ndose = dose;

            // Scales dose by deltaP steps of percentStep percent, e.g. dose 100, deltaP -2, step 5
            // gives 90; a negative result becomes 1.
            ndose += ndose * deltaP * percentStep / 100;
            if (ndose < 0)
            {
                ndose = 1;
            }
            return (UInt16)ndose;
        }
        private void GetRelatedIgnition(Byte productDeviceID)
        {
            /*
             *  Found DeviceIDLinkValveH, DeviceIDLinkValveC and DeviceIDLinkMixer whith the procduct identified by "productDeviceID"
             */
            if ((productDeviceID != 21) && (productDeviceID != 22))  // no carbonic and no cof3
            {
                // Combination values are 1-based: 1 maps to device 31, 2 to 32; cold valves start
                // at 51, mixers at 61.
                if (ProductValveHCombination[productDeviceID - 1] != 0) DeviceIDLinkValveH = (byte)((ProductValveHCombination[productDeviceID - 1] + 31 - 1));//modifica per arrivare a 32
                if (ProductValveCCombination[productDeviceID - 1] != 0) DeviceIDLinkValveC = (byte)((ProductValveCCombination[productDeviceID - 1] + 51 - 1));//modifica per arrivare a 52
                if (ProductMixerCombination[productDeviceID - 1] != 0) DeviceIDLinkMixer = (byte)((ProductMixerCombination[productDeviceID - 1] + 61 - 1));//modifica per arrivare a 62
            }
        }
    }
}
