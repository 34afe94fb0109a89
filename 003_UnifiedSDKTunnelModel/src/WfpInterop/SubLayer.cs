/*
 * Describes a WFP sublayer with a key, a weight and display data, all editable until
 * Session.AddSubLayer seals it by storing the session and provider. After sealing, TryAddFilter
 * forwards filters to that session. Session reads the sublayer's Provider key and Session handle
 * when it adds filters.
 */
using System;
using System.Globalization;
using UnifiedSDK.Core.Properties;
using UnifiedSDK.Tunnel.Model.Common;

namespace UnifiedSDK.Tunnel.Model.WfpInterop;

internal sealed class SubLayer : WfpObject
{
    /// <summary>
    /// Random unless set before sealing.
    /// </summary>
    private Guid key = Guid.NewGuid();

    private int weight;

    internal Session? Session { get; set; }

    internal WfpProvider? Provider { get; set; }

    internal Guid Key
    {
        get
        {
            return this.key;
        }

        set
        {
            if (this.IsSealed())
            {
                throw new InvalidOperationException(ErrorMessages.YouCantModifySubLayerKeyAfterItHasBeenAdded);
            }

            this.key = value;
        }
    }

    /// <summary>
    /// Stored as an int but limited to the ushort range, so 70000 or -1 throws
    /// ArgumentOutOfRangeException. Any change after sealing also throws.
    /// </summary>
    internal int Weight
    {
        get
        {
            return this.weight;
        }

        set
        {
            this.ThrowIfSealed();
            bool valid;
            if ((value >= (int)0) && (value <= (int)65535))
            {
                valid = true;
            }
            else
            {
                valid = false;
            }

            if (!valid)
            {
                var msg = string.Format(CultureInfo.InvariantCulture, "{0} must be in the range [{1}, {2}].", nameof(this.Weight), ushort.MinValue, ushort.MaxValue);
                throw new ArgumentOutOfRangeException(nameof(value), msg);
            }

            this.weight = value;
        }
    }

    /// <summary>
    /// Session is null until the sublayer is sealed, so AddSubLayer must have run first.
    /// </summary>
    internal bool TryAddFilter(Filter filter)
    {
        return this.Session!.TryAddFilter(this, filter);
    }

    internal void Seal(Session session, WfpProvider provider)
    {
        this.ThrowIfSealed();

        this.Session = session;
        this.Provider = provider;
    }

    protected override bool IsSealed()
    {
        return this.Session != null;
    }
}
