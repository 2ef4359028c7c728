/*
 * Pairs a plug name with whether that plug is on; both values are set by the constructor and only
 * read afterwards.
 */
using Lornevia.CommonAndInterfaces.Utility.Powers;

namespace Lornevia.CommonAndInterfaces.Utility.Powers
{
    public class PlugStatus
    {
        public PlugStatus(IpsPlugName ipsPlugName, bool isOn)
        {
            IpsPlugName = ipsPlugName;

            IsOn = isOn;
        }

        public IpsPlugName IpsPlugName { get; private set; }

        public bool IsOn { get; private set; }
    }
}
