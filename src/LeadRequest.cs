using System.Reflection;

using UnityEngine;

using SolveTo.Http;
using SolveTo.Utils;

namespace SolveTo
{
    /// <summary>
    /// Represents a delegate that is invoked when ad contact address is retrieved.
    /// </summary>
    public delegate void AdContactGeneratedCallback(bool success);

    delegate void LeadCreatedCallback(bool success);

    [Obfuscation(Exclude=true)]
#pragma warning disable 0618
    class LeadRequest {
        public int adSpaceInstanceID = 0;
        public LeadRequest() {}
    }
#pragma warning restore 0618
    [Obfuscation(Exclude=true)]
#pragma warning disable 0618
    class LeadResponse {
        public bool result = false;
        public LeadResponse() {}
    }
#pragma warning restore 0618
}
