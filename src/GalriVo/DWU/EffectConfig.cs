/*
 * A plain settings record pairing a default flag with effect and sound names.
 */
namespace GalriVo.DWU
{
    public class EffectConfig 
    {
        public bool isDefault;
        public string effectName;
        public string soundName;
    }
}
