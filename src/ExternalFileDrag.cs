using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;
using Selbevex.Services;

namespace RalriTor.Data;

/// <summary>
/// The drags that come from OUTSIDE this window.
///
/// Two receivers share the game window's handle: OLE's IDropTarget, which
/// sees the live position of a drag, and the classic WM_DROPFILES message,
/// read through a borrowed native window.
///
/// Audio files are tracked while they move and handed over at the drop
/// position; any other file is accepted as an import. A text drag is offered
/// to the service registry, which may claim it as an asset drag; its handle
/// then travels as a "splice-asset:" path.
/// </summary>
internal static class ExternalFileDrag
{
    /// <summary>Live position of an audio drag over the window, in client coordinates.</summary>
    public static Action<string, int, int> DragMoved;

    public static Action DragCancelled;
    public static Action<IReadOnlyList<string>, int, int> Dropped;

    /// <summary>
    /// Attaches both receivers to the window. The WM_DROPFILES window follows
    /// the handle on every call; the OLE target is registered once.
    /// </summary>
    public static void Install(nint hwnd)
    {
        // A zero handle has nothing to attach to; both receivers stay as they were.
        if (hwnd == IntPtr.Zero) return;

        if (shellDropWindow == null)
        {
            shellDropWindow = new ShellDropWindow();
        }
        // A new handle releases the old one first, because a NativeWindow holds only one handle at
        // a time.
        if (shellDropWindow.Handle != hwnd)
        {
            if (shellDropWindow.Handle != IntPtr.Zero)
            {
                shellDropWindow.ReleaseHandle();
            }

            shellDropWindow.AssignHandle(hwnd);
        }

        // Order matters: OleInitialize first, then drop any registration
        // left on the window, and only then register this target.
        if (installed)
        {
            return;
        }

        try
        {
            OleInitialize(IntPtr.Zero);
            // Registering over an existing target fails, so any earlier registration on the window
            // is revoked first.
            RevokeDragDrop(hwnd);
            target = new Target(hwnd);
            int result = RegisterDragDrop(hwnd, target);
            // A nonzero HRESULT leaves the target unset, so Simulate throws and a later Install
            // tries again.
            if (result != 0)
            {
                Console.WriteLine($"[drag] RegisterDragDrop failed 0x{result.ToString("X8", CultureInfo.InvariantCulture)} — file drops fall back to SDL");
                target = null;
                return;
            }

            installed = true;
            Console.WriteLine("[drag] external drag tracking installed");
        }
        catch (Exception failure)
        {
            Console.WriteLine("[drag] install failed: " + failure.Message);
        }
    }

    // ── IDropTarget ───────────────────────────────────────────────────────

    private static ShellDropWindow shellDropWindow;

    private static Target target;
    private static bool installed;

    /// <summary>True while <see cref="Simulate"/> runs: no frames are pumped then.</summary>
    private static bool simulating;

    /// <summary>
    /// Shares the audio list with the rest of the import code, so a file counts as audio the same
    /// way everywhere.
    /// </summary>
    private static readonly string[] AudioExtensions = FileDrops.AudioExtensions;

    private static bool LooksLikeAudio(string path)
        => HasExtension(path, AudioExtensions);

    private static bool HasExtension(string path, string[] extensions)
    {
        if (string.IsNullOrEmpty(path))
        {
            return false;
        }

        // GetExtension keeps the leading dot, so the candidates must carry one too; the match
        // ignores case, so ".WAV" matches ".wav".
        string extension = Path.GetExtension(path);
        foreach (string candidate in extensions)
        {
            if (string.Equals(extension, candidate, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    private static void PumpFrame()
    {
        // A simulated drag runs on the caller's own stack, where pumping a frame would re-enter
        // the frame that asked.
        if (simulating)
        {
            return;
        }

        try
        {
            RalriTorGame.Current?.PumpExternalDragFrame();
        }
        catch
        {
            // A failed frame must not abort the OS drag.
        }
    }

    // ── The simulated drag ────────────────────────────────────────────

    /// <summary>
    /// Runs a complete external drag of one file through the installed
    /// target — enter, over, drop — at the given client position, and
    /// returns whether it was claimed and whether it was dropped.
    /// </summary>
    public static (bool Claimed, bool Dropped) Simulate(string path, int clientX, int clientY)
    {
        if (target == null)
        {
            throw new InvalidOperationException("the drop target is not installed");
        }

        var file = new System.Windows.Forms.DataObject();
        file.SetData(DataFormats.FileDrop, new[] { path });
        // The caller passes client coordinates, but the target expects screen ones as OLE delivers
        // them and converts them back.
        var screen = new POINT { X = clientX, Y = clientY };
        ClientToScreen(target.Hwnd, ref screen);
        var point = new POINTL { X = screen.X, Y = screen.Y };

        const int leftButton = 1; // MK_LBUTTON

        simulating = true;
        try
        {
            // Each call resets the effect to Copy, because the target writes None into it to
            // refuse.
            int effect = (int)DragDropEffects.Copy;
            target.DragEnter(file, leftButton, point, ref effect);
            // Refused at enter means nothing claimed the drag; DragLeave still runs so the
            // target's state is cleared.
            if (effect == (int)DragDropEffects.None)
            {
                target.DragLeave();
                return (false, false);
            }

            effect = (int)DragDropEffects.Copy;
            target.DragOver(leftButton, point, ref effect);
            if (effect == (int)DragDropEffects.None)
            {
                target.DragLeave();
                // Claimed but not ready: the drag is reported as claimed, yet nothing is dropped.
                return (true, false);
            }

            effect = (int)DragDropEffects.Copy;
            target.Drop(file, 0, point, ref effect);
            return (true, true);
        }
        finally
        {
            // Cleared in finally so an exception from a handler cannot leave frame pumping
            // switched off.
            simulating = false;
        }
    }

    [DllImport("ole32.dll")]
    private static extern int OleInitialize(IntPtr reserved);

    [DllImport("ole32.dll")]
    private static extern int RegisterDragDrop(IntPtr hwnd, [MarshalAs(UnmanagedType.Interface)] IDropTarget target);

    [DllImport("ole32.dll")]
    private static extern int RevokeDragDrop(IntPtr hwnd);

    [DllImport("user32.dll")]
    private static extern bool ScreenToClient(IntPtr hwnd, ref POINT point);

    [DllImport("user32.dll")]
    private static extern bool ClientToScreen(IntPtr hwnd, ref POINT point);

    /// <summary>
    /// Receives <c>WM_DROPFILES</c> on the borrowed window handle. Every
    /// other message passes through to the window's own WndProc.
    /// </summary>
    private sealed class ShellDropWindow : NativeWindow
    {
        [DllImport("shell32.dll", EntryPoint = "DragQueryFileW", ExactSpelling = true, CharSet = CharSet.Unicode)]
        private static extern uint DragQueryFile(IntPtr drop, uint index, [Out] System.Text.StringBuilder path, uint capacity);

        [DllImport("shell32.dll", ExactSpelling = true)]
        private static extern void DragFinish(IntPtr drop);

        protected override void WndProc(ref Message message)
        {
            // 0x0233 is WM_DROPFILES; every other message goes to the window's own procedure
            // unchanged.
            if (message.Msg != 0x0233) // WM_DROPFILES
            {
                base.WndProc(ref message);
                return;
            }

            // Each path gets its own buffer; a failed read is reported, never
            // thrown out of the window procedure.
            var paths = new List<string>();
            try
            {
                // Index 0xFFFFFFFF asks for the file count instead of a name.
                uint total = DragQueryFile(message.WParam, 0xFFFFFFFF, null, 0);
                for (uint i = 0; i < total; i++)
                {
                    // A null buffer returns the name's length without the terminating null, hence
                    // the +1 below.
                    uint length = DragQueryFile(message.WParam, i, null, 0);
                    var filename = new System.Text.StringBuilder(checked((int)length + 1));
                    // A shorter read than the reported length means the name was cut off, so the
                    // whole read is treated as failed.
                    if (DragQueryFile(message.WParam, i, filename, (uint)filename.Capacity) != length)
                    {
                        throw new IOException("Could not read the complete dropped filename.");
                    }

                    paths.Add(filename.ToString());
                }
            }
            catch (Exception failure)
            {
                Toasts.Keep($"Could not read dropped filenames: {failure.Message}", ToastKind.Problem);
            }
            finally
            {
                // DragFinish releases the drop handle whether or not reading succeeded.
                DragFinish(message.WParam);
            }

            // Runs even after a failed read; the paths read before the failure are still queued.
            DropImport.EnqueuePaths(paths, FileDrops.MousePoint());
            message.Result = IntPtr.Zero;
        }
    }

    private sealed class Target : IDropTarget
    {
        private readonly nint hwnd;
        private string draggedPath;

        /// <summary>
        /// The registry's claim on the current drag, kept while its item is
        /// not ready yet; DragOver asks again until it is.
        /// </summary>
        private string pendingClaim;

        private string importPath;

        public Target(nint hwnd)
        {
            this.hwnd = hwnd;
        }

        public nint Hwnd => hwnd;

        /// <summary>
        /// Offers the drag's text to the service registry. Returns false when
        /// nothing claims it; otherwise sets the effect — None while the item
        /// is not ready (showing its refusal, if any), Copy once it is.
        /// </summary>
        private bool TryClaim(string text, ref int effect)
        {
            var registry = ServiceHost.Registry;
            if (registry == null)
            {
                return false;
            }

            // A pending claim is reused rather than offered again, so DragOver, which passes no
            // text, can still re-check readiness.
            string handle = pendingClaim ?? registry.ClaimDrag(text);
            if (string.IsNullOrEmpty(handle))
            {
                return false;
            }

            // Kept even while the item is not ready, so the next DragOver asks again.
            pendingClaim = handle;
            var (destination, source) = registry.ResolveDragHandle(handle);
            var dragged = destination?.DescribeDrag(source);
            if (dragged == null || !dragged.Ready)
            {
                string refusal = dragged?.Refusal;
                if (refusal != null)
                {
                    // Shown while the drag is still in flight, where the user is looking.
                    StatusBar.ShowTransient(refusal);
                    PumpFrame();
                }

                effect = (int)DragDropEffects.None;
                return true;
            }

            draggedPath = "splice-asset:" + handle;
            // The asset's name and tempo are keyed by the synthetic path, so the wave source can
            // find them once the handle arrives as a path.
            DroppedFileWaveSource.AssetNames[draggedPath] = dragged.Name;
            if (dragged.Bpm is float bpm)
            {
                DroppedFileWaveSource.AssetBpm[draggedPath] = bpm;
            }

            effect = (int)DragDropEffects.Copy;
            return true;
        }

        private static string[] Files(object data)
        {
            try
            {
                var dataObject = data as System.Windows.Forms.IDataObject ?? new System.Windows.Forms.DataObject(data);
                if (dataObject.GetDataPresent(DataFormats.FileDrop) && dataObject.GetData(DataFormats.FileDrop) is string[] files)
                {
                    return files;
                }
            }
            catch (Exception failure)
            {
                Console.WriteLine("[drag] could not read the dropped file list: " + failure.Message);
            }

            return Array.Empty<string>();
        }

        /// <summary>The drag's text, from the first plain text format that carries any.</summary>
        private static string TextPayload(object data)
        {
            try
            {
                var dataObject = data as System.Windows.Forms.IDataObject ?? new System.Windows.Forms.DataObject(data);
                foreach (string format in new[] { DataFormats.UnicodeText, DataFormats.Text, DataFormats.StringFormat })
                {
                    if (dataObject.GetDataPresent(format))
                    {
                        string text = dataObject.GetData(format) as string;
                        if (!string.IsNullOrEmpty(text)) return text;
                    }
                }
            }
            catch (Exception failure)
            {
                Console.WriteLine("[drag] could not read the drag's text: " + failure.Message);
            }

            return null;
        }

        /// <summary>
        /// Long text is cut at 400 characters so a refused drag cannot flood the log.
        /// </summary>
        private static string Describe(string text)
            => text == null ? "<none>" : $"\"{(text.Length > 400 ? text.Substring(0, 400) + "…" : text)}\"";

        /// <summary>The drag's offered format list, for the log line of a refused drag.</summary>
        private static string DescribeFormats(object data)
        {
            try
            {
                var dataObject = data as System.Windows.Forms.IDataObject ?? new System.Windows.Forms.DataObject(data);
                return string.Join(", ", dataObject.GetFormats());
            }
            catch (Exception failure)
            {
                return "unreadable: " + failure.Message;
            }
        }

        private (int X, int Y) ToClient(POINTL screen)
        {
            var point = new POINT { X = screen.X, Y = screen.Y };
            ScreenToClient(hwnd, ref point);
            return (point.X, point.Y);
        }

        public int DragEnter(object data, int keyState, POINTL point, ref int effect)
        {
            string[] files = Files(data);
            // Only the first file decides what kind of drag this is; the full list is read again
            // on drop.
            draggedPath = files.Length > 0 ? files[0] : null;
            importPath = null;
            // Any non-audio file is taken as an import and gets no live tracking.
            if (draggedPath is not null && !LooksLikeAudio(draggedPath))
            {
                // An importable file: accepted as an import, handed to the
                // studio on drop.
                importPath = draggedPath;
                draggedPath = null;
                effect = (int)DragDropEffects.Copy;
                Console.WriteLine("[drag] enter (import): " + Path.GetFileName(importPath));
                return 0;
            }

            // No file: the drag's text may still be claimed as an asset.
            if (!LooksLikeAudio(draggedPath))
            {
                string payload = TextPayload(data);
                // The claim may accept the drag or set None while the item is not ready; either
                // way the drag counts as handled.
                if (TryClaim(payload, ref effect))
                {
                    return 0;
                }

                Console.WriteLine("[drag] refused: path=" + (draggedPath ?? "<none>")
                    + " formats=[" + DescribeFormats(data) + "] text=" + Describe(payload));
                draggedPath = null;
                effect = (int)DragDropEffects.None;
                return 0;
            }

            effect = (int)DragDropEffects.Copy;
            var (x, y) = ToClient(point);
            Console.WriteLine($"[drag] enter: {Path.GetFileName(draggedPath)} at client {x},{y}");
            try
            {
                DragMoved?.Invoke(draggedPath, x, y);
            }
            catch (Exception failure)
            {
                Console.WriteLine("[drag] enter handler failed: " + failure.Message);
            }

            PumpFrame();
            return 0;
        }

        public int DragOver(int keyState, POINTL point, ref int effect)
        {
            // An import drag is accepted everywhere; it is routed on drop.
            if (importPath is not null)
            {
                effect = (int)DragDropEffects.Copy;
                return 0;
            }

            // The deferred claim, re-asked per frame until it lands.
            if (draggedPath is null && pendingClaim is not null)
            {
                // Once the claim lands it sets draggedPath, so the tracking below starts on the
                // same frame.
                TryClaim(null, ref effect);
            }

            if (draggedPath is null)
            {
                effect = (int)DragDropEffects.None;
                return 0;
            }

            effect = (int)DragDropEffects.Copy;
            var (x, y) = ToClient(point);
            try
            {
                DragMoved?.Invoke(draggedPath, x, y);
            }
            catch
            {
                // The drag handlers belong to the studio's loop; an exception
                // there must not abort the OS drag.
            }

            PumpFrame();
            return 0;
        }

        /// <summary>Whether the path is a claimed asset's handle rather than a file.</summary>
        private static bool IsAssetHandle(string path)
            => path is not null && path.StartsWith("splice-asset:", StringComparison.Ordinal);

        public int DragLeave()
        {
            // All three fields are cleared, so the next DragEnter starts with no leftover claim or
            // import.
            importPath = null;
            draggedPath = null;
            pendingClaim = null;
            try
            {
                DragCancelled?.Invoke();
            }
            catch (Exception failure)
            {
                Console.WriteLine("[drag] leave handler failed: " + failure.Message);
            }

            PumpFrame();
            return 0;
        }

        public int Drop(object data, int keyState, POINTL point, ref int effect)
        {
            string[] files = Files(data);

            // A claimed asset drag reaches Drop with no file list: its handle
            // is what gets dropped.
            string dragged = files.Length == 0 && draggedPath is not null && IsAssetHandle(draggedPath) ? draggedPath : null;
            importPath = null;
            draggedPath = null;
            pendingClaim = null;
            // Drop always reports Copy; refusals already happened at enter or over.
            effect = (int)DragDropEffects.Copy;

            var (x, y) = ToClient(point);
            try
            {
                if (dragged is not null)
                {
                    Dropped?.Invoke(new[] { dragged }, x, y);
                }
                else
                {
                    Dropped?.Invoke(files, x, y);
                }
            }
            catch (Exception failure)
            {
                Console.WriteLine("[drag] drop handler failed: " + failure.Message);
            }

            try
            {
                // Fires after the drop too, so whatever shows the live drag is torn down the same
                // way as on a leave.
                DragCancelled?.Invoke();
            }
            catch (Exception failure)
            {
                Console.WriteLine("[drag] drop cleanup failed: " + failure.Message);
            }

            return 0;
        }
    }

    // ── COM interop for IDropTarget ───────────────────────────────────────

    [ComImport]
    [Guid("00000122-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IDropTarget
    {
        [PreserveSig]
        int DragEnter([MarshalAs(UnmanagedType.Interface)] object data, int keyState, POINTL point, ref int effect);

        [PreserveSig]
        int DragOver(int keyState, POINTL point, ref int effect);

        [PreserveSig]
        int DragLeave();

        [PreserveSig]
        int Drop([MarshalAs(UnmanagedType.Interface)] object data, int keyState, POINTL point, ref int effect);
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct POINT
    {
        public int X;
        public int Y;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct POINTL
    {
        public int X;
        public int Y;
    }
}
