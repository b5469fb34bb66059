// The data behind the licence editor (namespace MSZ). The licence runtime is not part of this
// tree: this model is written to refuse, so it reads no licence and offers no option.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MSZ
{
    public class LicenseDataModel
    {
        public LicenseDataModel(bool managerMode)
        {
            ManagerMode = managerMode;
        }

        public bool ManagerMode { get; private set; }

        /// <summary>The default text of each option, by setting name.</summary>
        public Dictionary<string, string> DefaultValues { get; set; }

        /// <summary>The names of the licensed yes/no options (none).</summary>
        public IList<string> BOptionMap { get; } = new List<string>();

        /// <summary>The names of the licensed numeric options (none).</summary>
        public IList<string> IOptionMap { get; } = new List<string>();

        /// <summary>Reads the installed licence: there is none, so nothing is loaded.</summary>
        public Task Initialize()
        {
            return Task.FromResult(0);
        }
    }
}
