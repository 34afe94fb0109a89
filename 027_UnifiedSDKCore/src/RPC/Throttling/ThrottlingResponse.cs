/*
 * Collects the results of one throttling call, one MethodResponse per requested operation.
 * Operations a request may carry several times get a list, and the others get a single result. A
 * reader fills the object by name through IItem.Assign, which either appends one result to a list
 * or replaces the list with a whole sequence. The constructor has to run first so that the lists
 * exist before anything is appended. Null single results are left out of JSON output, but the
 * lists always exist and are written, even when empty.
 */
namespace UnifiedSDK.Core.RPC.Throttling
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json;

    /// <summary>
    /// <para>Represents the Throttling method response.</para>
    /// </summary>
    [Serializable]
    public sealed class ThrottlingResponse : IItem
    {
        /// <summary>
        /// The List fields are created by the constructor, so they are never null unless a setter
        /// assigns null. The single MethodResponse fields stay null until Assign or a setter sets
        /// them, and they are then left out of JSON.
        /// </summary>
        private List<MethodResponse> removeprocess;
        private MethodResponse removeallprocesses;
        private List<MethodResponse> clearspeedlimits;
        private List<MethodResponse> removespeedlimit;
        private MethodResponse removeallspeedlimits;
        private MethodResponse defaultspeedlimit;
        private List<MethodResponse> setspeedlimit;
        private List<MethodResponse> addprocesses;
        private MethodResponse enable;
        private MethodResponse disable;

        /// <summary>
        /// Initializes a new instance of the <see cref="ThrottlingResponse"/> class.
        /// </summary>
        public ThrottlingResponse()
        {
            // The lists are built up front so that the first single item passed to Assign can be
            // added with Add without a null check. Because NullValueHandling.Ignore skips only
            // null values, these lists serialize as empty arrays when no result arrived.
            this.removeprocess = new List<MethodResponse>();
            this.clearspeedlimits = new List<MethodResponse>();
            this.removespeedlimit = new List<MethodResponse>();
            this.setspeedlimit = new List<MethodResponse>();
            this.addprocesses = new List<MethodResponse>();
        }

        /// <summary>
        /// Response to remove a process request.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<MethodResponse> RemoveProcess
        {
            get { return this.removeprocess; }
            set { this.removeprocess = value; }
        }

        /// <summary>
        /// Response to remove all processes request.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public MethodResponse RemoveAllProcesses
        {
            get { return this.removeallprocesses; }
            set { this.removeallprocesses = value; }
        }

        /// <summary>
        /// Response to clear a speed limit request.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<MethodResponse> ClearSpeedLimits
        {
            get { return this.clearspeedlimits; }
            set { this.clearspeedlimits = value; }
        }

        /// <summary>
        /// Response to remove a speed limit request.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<MethodResponse> RemoveSpeedLimit
        {
            get { return this.removespeedlimit; }
            set { this.removespeedlimit = value; }
        }

        /// <summary>
        /// Response to remove all speed limits request.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public MethodResponse RemoveAllSpeedLimits
        {
            get { return this.removeallspeedlimits; }
            set { this.removeallspeedlimits = value; }
        }

        /// <summary>
        /// Response to set the default speed limit request.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public MethodResponse DefaultSpeedLimit
        {
            get { return this.defaultspeedlimit; }
            set { this.defaultspeedlimit = value; }
        }

        /// <summary>
        /// Represents the results for each new speed limit in your speed limit request.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<MethodResponse> SetSpeedLimit
        {
            get { return this.setspeedlimit; }
            set { this.setspeedlimit = value; }
        }

        /// <summary>
        /// Response to add a process request.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<MethodResponse> AddProcesses
        {
            get { return this.addprocesses; }
            set { this.addprocesses = value; }
        }

        /// <summary>
        /// Response to enable the speed limits.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public MethodResponse Enable
        {
            get { return this.enable; }
            set { this.enable = value; }
        }

        /// <summary>
        /// Response to disable the speed limits.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public MethodResponse Disable
        {
            get { return this.disable; }
            set { this.disable = value; }
        }

        /// <summary>
        /// Assign is an explicit interface member, so it can be called only through an IItem
        /// reference. It checks name against each string returned by WvlHoVup1d using ==, which is
        /// ordinal and case-sensitive. The first match handles the value and returns, so a name is
        /// never applied to two properties.
        /// </summary>
        void IItem.Assign(string name, object value)
        {
            if (name == zXirxr2EBHsb2QfSMm.vL4iSbXrnKa9u9iMKX.WvlHoVup1d(2846))
            {
                // A single MethodResponse is appended, so repeated calls with the same name build
                // up the list one item at a time. Any other value is treated as a whole sequence.
                if (value is MethodResponse)
                {
                    this.RemoveProcess.Add(value as MethodResponse);
                    return;
                }
                // ToList builds a new list that replaces the current one, so items appended
                // earlier are dropped. For example, one single result followed by an array of two
                // leaves two items, not three. If value is null, or is not an
                // IEnumerable<MethodResponse>, the "as" cast yields null and ToList throws
                // ArgumentNullException.
                this.RemoveProcess = (value as IEnumerable<MethodResponse>).ToList<MethodResponse>();
                return;
            }
            if (name == zXirxr2EBHsb2QfSMm.vL4iSbXrnKa9u9iMKX.WvlHoVup1d(2906))
            {
                // For single-result names, a value that is not a MethodResponse becomes null
                // through "as". It quietly clears the property instead of throwing.
                this.RemoveAllProcesses = value as MethodResponse;
                return;
            }
            if (name == zXirxr2EBHsb2QfSMm.vL4iSbXrnKa9u9iMKX.WvlHoVup1d(2946))
            {
                if (value is MethodResponse)
                {
                    this.ClearSpeedLimits.Add(value as MethodResponse);
                    return;
                }
                // Uses the same rule of appending one item or replacing the list with a sequence
                // as the RemoveProcess branch, applied here to ClearSpeedLimits.
                this.ClearSpeedLimits = (value as IEnumerable<MethodResponse>).ToList<MethodResponse>();
                return;
            }
            if (name == zXirxr2EBHsb2QfSMm.vL4iSbXrnKa9u9iMKX.WvlHoVup1d(2982))
            {
                if (value is MethodResponse)
                {
                    this.RemoveSpeedLimit.Add(value as MethodResponse);
                    return;
                }
                this.RemoveSpeedLimit = (value as IEnumerable<MethodResponse>).ToList<MethodResponse>();
                return;
            }
            if (name == zXirxr2EBHsb2QfSMm.vL4iSbXrnKa9u9iMKX.WvlHoVup1d(3018))
            {
                this.RemoveAllSpeedLimits = value as MethodResponse;
                return;
            }
            if (name == zXirxr2EBHsb2QfSMm.vL4iSbXrnKa9u9iMKX.WvlHoVup1d(3062))
            {
                this.DefaultSpeedLimit = value as MethodResponse;
                return;
            }
            if (name == zXirxr2EBHsb2QfSMm.vL4iSbXrnKa9u9iMKX.WvlHoVup1d(2876))
            {
                if (value is MethodResponse)
                {
                    this.SetSpeedLimit.Add(value as MethodResponse);
                    return;
                }
                this.SetSpeedLimit = (value as IEnumerable<MethodResponse>).ToList<MethodResponse>();
                return;
            }
            if (name == zXirxr2EBHsb2QfSMm.vL4iSbXrnKa9u9iMKX.WvlHoVup1d(3100))
            {
                if (value is MethodResponse)
                {
                    this.AddProcesses.Add(value as MethodResponse);
                    return;
                }
                this.AddProcesses = (value as IEnumerable<MethodResponse>).ToList<MethodResponse>();
                return;
            }
            if (name == zXirxr2EBHsb2QfSMm.vL4iSbXrnKa9u9iMKX.WvlHoVup1d(3128))
            {
                this.Enable = value as MethodResponse;
                return;
            }
            if (name == zXirxr2EBHsb2QfSMm.vL4iSbXrnKa9u9iMKX.WvlHoVup1d(3144))
            {
                this.Disable = value as MethodResponse;
                return;
            }

            // This line is reached only when no branch matched name. The unmatched name is
            // appended to the message text, and the second argument is passed as
            // ArgumentException's parameter name.
            throw new ArgumentException(zXirxr2EBHsb2QfSMm.vL4iSbXrnKa9u9iMKX.WvlHoVup1d(678) + name, zXirxr2EBHsb2QfSMm.vL4iSbXrnKa9u9iMKX.WvlHoVup1d(726));
        }
    }
}
