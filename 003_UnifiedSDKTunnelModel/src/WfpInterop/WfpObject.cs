/*
 * Base for WFP objects that are editable until registered with a session and read-only afterwards.
 * Subclasses say when they are sealed, and the setters and the subclasses call the ThrowIf guards.
 * GetAppId turns a file path into the application-id blob form: a lowercased NT device path in
 * UTF-16 with a trailing NUL.
 */
using System.IO;
using System;
using System.Text;
using UnifiedSDK.Tunnel.Model.Interop;

namespace UnifiedSDK.Tunnel.Model.WfpInterop
{
    internal abstract class WfpObject
    {
        /// <summary>
        /// The buffer size in characters for the QueryDosDeviceW result.
        /// </summary>
        private const int UcchMax = 65536;

        internal string Name
        {
            get => this.DisplayData.Name;
            // Setting the name is refused after registration. The display data is created on first
            // use.
            set
            {
                this.ThrowIfSealed();
                DisplayData displayData = this.DisplayData;
                if (displayData == null)
                    this.DisplayData = new DisplayData(value);
                else
                    this.DisplayData.Name = value;
            }
        }

        internal string? Description
        {
            get => this.DisplayData?.Description;
            set
            {
                this.ThrowIfSealed();
                DisplayData displayData = this.DisplayData;
                // With no display data yet, it is created from the description value alone.
                if (displayData == null)
                    this.DisplayData = new DisplayData(value!, value!);
                else
                    this.DisplayData.Description = value;
            }
        }

        protected DisplayData? DisplayData { get; private set; }

        internal static FwpmBlobMemory GetAppId(string path)
        {
            string fullPath = Path.GetFullPath(path);

            // Reduces the root to the bare drive, so "C:\" becomes "C:", which is the form
            // QueryDosDeviceW expects.
            string? disk = Path.GetPathRoot(fullPath)?.TrimEnd('\\');

            if (string.IsNullOrEmpty(disk))
                throw new DriveNotFoundException("Cannot process path '" + path + "'");

            StringBuilder realName = new StringBuilder(UcchMax);

            // A zero return from QueryDosDeviceW means the drive has no device mapping.
            int success = Interop.UnsafeNativeMethods.QueryDosDeviceW(disk!.ToLowerInvariant(), realName, UcchMax);

            if (success == 0)
                throw new DriveNotFoundException("Cannot take driver name for disk '" + disk + "'");

            // Swaps the drive for its device path, giving something like
            // "\Device\HarddiskVolume3\app\x.exe". The NUL is appended so the blob bytes contain a
            // terminated string.
            fullPath = fullPath.Replace(disk, realName.ToString()) + "\0";

            // The whole path is lowercased before it is encoded as UTF-16LE bytes.
            var appId = new FwpmBlobMemory(Encoding.Unicode.GetBytes(fullPath.ToLowerInvariant()));

            return appId;
        }

        /// <summary>
        /// Sealed means registered. Mutators call this guard first.
        /// </summary>
        protected internal void ThrowIfSealed()
        {
            if (this.IsSealed())
                throw new InvalidOperationException(GetType().Name + " has already been registered.");
        }

        protected internal void ThrowIfNotSealed()
        {
            if (!this.IsSealed())
                throw new InvalidOperationException(GetType().Name + " is not yet registered.");
        }

        protected abstract bool IsSealed();
    }
}
