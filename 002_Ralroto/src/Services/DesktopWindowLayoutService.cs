/*
 * Saves and restores window placement for the main window, the chat window, any open WinForms form
 * and the SolidWorks window, using small text files in the user's roaming application data folder.
 * Forms and windows are tracked once, get their saved bounds when attached, and write bounds plus
 * an open flag to a shared keyed file as they close. Workspace layouts arrange the main window and
 * chat, or the catalog window, next to SolidWorks, and fall back to computed defaults when nothing
 * usable is saved. Catalog summary view modes and a one-shot SolidWorks placement snapshot are
 * also kept here.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media;
using ralroto.Forms.Main;

namespace ralroto.Services
{
    // Owns desktop placement for the main window, chat window, and SolidWorks.
    // WPF windows report DIP sizes, while saved bounds are kept in screen pixels.
    // We sample WPF's per-window DPI scale and convert with Math.Round to avoid
    // locking saved bounds to truncated values after repeated layout saves.
    internal static class DesktopWindowLayoutService
    {
        /// <summary>
        /// Default chat panel width in screen pixels; GetChatWidth may shrink it to
        /// MinimumChatWidth on narrow screens.
        /// </summary>
        private const int PreferredChatWidth = 420;
        private const int MinimumChatWidth = 320;
        /// <summary>
        /// Width in pixels that GetChatWidth tries to leave for the main window and SolidWorks
        /// beside the chat panel.
        /// </summary>
        private const int MinimumWorkAreaWidth = 720;
        private const string ChatWorkspaceLayoutFileName = "chat-workspace.layout";
        private const string HiddenMainWorkspaceLayoutFileName = "hidden-main-workspace.layout";
        private const string MainWorkspaceLayoutFileName = "main-workspace.layout";
        /// <summary>
        /// One shared file for all tracked forms and windows, one line per type, keyed by the
        /// type's full name.
        /// </summary>
        private const string FormLayoutFileName = "form-bounds.layout";
        private const string StandardProductsWorkspaceLayoutFileName = "standard-products-workspace.layout";
        private const string StandardProductsSummaryViewLayoutFileName = "standard-products-summary-view.layout";
        /// <summary>
        /// The strings "main" and "solidWorks" serve both as summary-view keys and as bounds keys
        /// in the workspace layout files.
        /// </summary>
        private const string MainCatalogSummaryViewKey = "main";
        private const string SolidWorksCatalogSummaryViewKey = "solidWorks";

        /// <summary>
        /// Guards against attaching the closing handlers twice to the same form; entries are
        /// removed in the FormClosed handler.
        /// </summary>
        private static readonly HashSet<Form> TrackedForms = new HashSet<Form>();
        private static readonly HashSet<Window> TrackedWindows = new HashSet<Window>();
        /// <summary>
        /// One-shot snapshot taken by SetSolidWorksPlacementBeforeCatalog and cleared by
        /// RestoreSolidWorksPlacementBeforeCatalog, whether or not the restore succeeds.
        /// </summary>
        private static SolidWorksCatalogPlacement _solidWorksPlacementBeforeCatalog;

        public static void StartAutomaticFormLayoutPersistence(Window mainForm)
        {
            // The main window is attached directly, while WinForms forms are found later by
            // polling Application.OpenForms from the Idle handler.
            TrackWindowLayout(mainForm);
            // Removing before adding keeps a single Idle subscription if this method is called
            // more than once.
            System.Windows.Forms.Application.Idle -= Application_Idle;
            System.Windows.Forms.Application.Idle += Application_Idle;
        }

        public static void TrackFormLayout(Form form)
        {
            AttachFormLayoutPersistence(form);
        }

        public static bool HasSavedFormLayout(Form form)
        {
            SavedFormLayout layout;
            // A layout counts only when an entry for the form's type exists and its bounds pass
            // IsUsableBounds, so an off-screen entry reports false.
            return form != null && TryLoadSavedFormLayout(GetFormLayoutKey(form), out layout) && IsSavedFormLayoutUsable(layout);
        }

        public static void TrackWindowLayout(Window window)
        {
            AttachWindowLayoutPersistence(window);
        }

        public static bool HasSavedWindowLayout(Window window)
        {
            SavedFormLayout layout;
            // The key is the window's type name, so every instance of the same window type shares
            // one saved entry.
            return window != null && TryLoadSavedFormLayout(GetFormLayoutKey(window.GetType()), out layout) && IsSavedFormLayoutUsable(layout);
        }

        public static bool WasFormOpen(Type formType)
        {
            SavedFormLayout layout;
            // The open flag is returned even when the saved bounds would not be usable.
            return formType != null && TryLoadSavedFormLayout(GetFormLayoutKey(formType), out layout) && layout.IsOpen;
        }

        public static void SetFormOpenState(Type formType, bool isOpen)
        {
            if (formType == null)
            {
                return;
            }

            // UpdateSavedFormOpenState writes nothing when the type has no saved entry yet.
            UpdateSavedFormOpenState(GetFormLayoutKey(formType), isOpen);
        }

        public static bool WasMainWindowHidden()
        {
            return Properties.Settings.Default.main_window_hidden;
        }

        public static void SetMainWindowHidden(bool isHidden)
        {
            // Skipping an unchanged value avoids rewriting the user settings file on every call.
            if (Properties.Settings.Default.main_window_hidden == isHidden)
            {
                return;
            }

            Properties.Settings.Default.main_window_hidden = isHidden;
            Properties.Settings.Default.Save();
        }

        public static void ApplyChatWorkspaceLayout(Window mainForm, Window chatWindow)
        {
            ApplyWindowWorkspaceLayout(mainForm, chatWindow);
        }

        public static void ApplyDefaultChatWorkspaceLayout(Window mainForm, Window chatWindow)
        {
            ApplyDefaultWindowWorkspaceLayout(mainForm, chatWindow);
        }

        public static void ApplyMainWorkspaceLayout(Window mainForm)
        {
            ApplyWorkspaceLayout(mainForm, chatForm: null, includeChat: false);
        }

        public static bool SaveCurrentChatWorkspaceLayout(Window mainForm, Window chatWindow)
        {
            return SaveCurrentWindowWorkspaceLayout(mainForm, chatWindow);
        }

        public static bool SaveCurrentMainWorkspaceLayout(Window mainForm)
        {
            return SaveCurrentWorkspaceLayout(mainForm, chatForm: null, includeChat: false);
        }

        public static bool ResetSavedChatWorkspaceLayout(Window mainForm, Window chatWindow)
        {
            // The return value reflects only whether the saved file could be removed; the default
            // layout is applied either way.
            bool isBestEffort = TryDeleteSavedLayout(includeChat: true, isMainWindowVisible: IsMainWindowVisible(mainForm));
            ApplyDefaultWindowWorkspaceLayout(mainForm, chatWindow);
            return isBestEffort;
        }

        public static bool ResetSavedMainWorkspaceLayout(Window mainForm)
        {
            return ResetSavedWorkspaceLayout(mainForm, chatForm: null, includeChat: false);
        }

        private static void ApplyWindowWorkspaceLayout(Window mainForm, Window chatWindow)
        {
            if (!CanArrangeWindowWorkspace(mainForm, chatWindow))
            {
                return;
            }

            SavedWorkspaceLayout layout;
            // Visibility picks the file: a hidden main window reads the hidden-main layout instead
            // of the chat layout.
            bool isMainWindowVisible = mainForm.IsVisible;
            bool includeChat = true;
            if (
                TryLoadSavedLayout(includeChat, isMainWindowVisible, out layout) &&
                IsSavedLayoutUsable(layout, includeChat)
            )
            {
                // Saved bounds are applied only as a whole; if any required rectangle is unusable,
                // the whole layout falls back to defaults.
                ApplySavedWindowLayout(mainForm, chatWindow, layout);
                return;
            }

            ApplyDefaultWindowWorkspaceLayout(mainForm, chatWindow);
        }

        private static void ApplyDefaultWindowWorkspaceLayout(Window mainForm, Window chatWindow)
        {
            if (!CanArrangeWindowWorkspace(mainForm, chatWindow))
            {
                return;
            }

            WindowInteropHelper mainFormHelper = new WindowInteropHelper(mainForm);
            // EnsureHandle creates the native handle if it does not exist yet, so the screen can
            // be found before the window is shown.
            Screen mainFormScreen = Screen.FromHandle(mainFormHelper.EnsureHandle());
            Rectangle screenArea = mainFormScreen.WorkingArea;
            // Chat takes the right edge of the working area and main window plus SolidWorks share
            // the rest; with a 1920 px area the chat gets 420 px and the rest gets 1500 px.
            int chatWidth = GetChatWidth(screenArea);
            SetWindowBounds(chatWindow, GetRightPanelBounds(screenArea, chatWidth));
            Rectangle workBounds = GetRemainingWorkBounds(screenArea, chatWidth);
            ApplyDefaultWorkBounds(mainForm, workBounds);
        }

        private static bool SaveCurrentWindowWorkspaceLayout(Window mainForm, Window chatWindow)
        {
            if (!CanArrangeWindowWorkspace(mainForm, chatWindow))
            {
                return false;
            }

            SavedWorkspaceLayout layout = new SavedWorkspaceLayout
            {
                MainBounds = GetWindowBounds(mainForm),
                ChatBounds = GetWindowBounds(chatWindow)
            };
            // SolidWorks bounds are optional; when they cannot be read, HasSolidWorksBounds is
            // false and the field keeps its default empty rectangle.
            layout.HasSolidWorksBounds = SolidWorksConnectionService.TryGetWindowBounds(out layout.SolidWorksBounds);

            return TrySaveLayout(layout, includeChat: true, isMainWindowVisible: mainForm.IsVisible);
        }

        private static bool CanArrangeWindowWorkspace(Window mainForm, Window chatWindow)
        {
            // A dispatcher that has begun shutting down means the window can no longer be moved
            // safely, so nothing is arranged or saved then.
            return mainForm != null && !mainForm.Dispatcher.HasShutdownStarted && chatWindow != null;
        }

        private static bool IsMainWindowVisible(Window mainForm)
        {
            // A null main window counts as visible, so reset deletes the visible-main layout file
            // instead of the hidden-main one.
            return mainForm == null || mainForm.IsVisible;
        }

        private static void ApplySavedWindowLayout(Window mainForm, Window chatWindow, SavedWorkspaceLayout layout)
        {
            // The chat is placed before the main window; SolidWorks is moved only when the saved
            // file held bounds for it.
            SetWindowBounds(chatWindow, layout.ChatBounds);
            SetWindowBounds(mainForm, layout.MainBounds);
            if (layout.HasSolidWorksBounds)
            {
                SolidWorksConnectionService.TrySetWindowBounds(layout.SolidWorksBounds);
            }
        }

        private static void ApplyWorkspaceLayout(Window mainForm, Form chatForm, bool includeChat)
        {
            if (!CanArrangeWorkspace(mainForm, chatForm, includeChat))
            {
                return;
            }

            SavedWorkspaceLayout layout;
            // With includeChat false and the main window hidden, this reads the same hidden-main
            // file that the chat workspace uses.
            bool isMainWindowVisible = mainForm.IsVisible;
            if (
                TryLoadSavedLayout(includeChat, isMainWindowVisible, out layout) &&
                IsSavedLayoutUsable(layout, includeChat)
            )
            {
                ApplySavedLayout(mainForm, chatForm, layout);
                return;
            }

            ApplyDefaultWorkspaceLayout(mainForm, chatForm, includeChat);
        }

        private static void ApplyDefaultWorkspaceLayout(Window mainForm, Form chatForm, bool includeChat)
        {
            if (!CanArrangeWorkspace(mainForm, chatForm, includeChat))
            {
                return;
            }

            WindowInteropHelper mainFormHelper = new WindowInteropHelper(mainForm);
            Screen mainFormScreen = Screen.FromHandle(mainFormHelper.EnsureHandle());
            Rectangle screenArea = mainFormScreen.WorkingArea;
            // Without chat the whole working area goes to the main window and SolidWorks.
            Rectangle workBounds = screenArea;

            if (includeChat)
            {
                int chatWidth = GetChatWidth(screenArea);
                SetFormBounds(chatForm, GetRightPanelBounds(screenArea, chatWidth));
                workBounds = GetRemainingWorkBounds(screenArea, chatWidth);
            }

            ApplyDefaultWorkBounds(mainForm, workBounds);
        }

        private static bool SaveCurrentWorkspaceLayout(Window mainForm, Form chatForm, bool includeChat)
        {
            if (!CanArrangeWorkspace(mainForm, chatForm, includeChat))
            {
                return false;
            }

            SavedWorkspaceLayout layout = new SavedWorkspaceLayout();

            layout.MainBounds = GetWindowBounds(mainForm);
            if (includeChat)
            {
                // When chat is excluded, ChatBounds stays empty and is still written as zeros,
                // which the loader parses but does not check for a main-only layout.
                layout.ChatBounds = GetFormBounds(chatForm);
            }
            layout.HasSolidWorksBounds = SolidWorksConnectionService.TryGetWindowBounds(out layout.SolidWorksBounds);
            return TrySaveLayout(layout, includeChat, mainForm.IsVisible);
        }

        private static bool ResetSavedWorkspaceLayout(Window mainForm, Form chatForm, bool includeChat)
        {
            bool isBestEffort = TryDeleteSavedLayout(includeChat, IsMainWindowVisible(mainForm));
            ApplyDefaultWorkspaceLayout(mainForm, chatForm, includeChat);
            return isBestEffort;
        }

        private static bool CanArrangeWorkspace(Window mainForm, Form chatForm, bool includeChat)
        {
            if (mainForm == null || mainForm.Dispatcher.HasShutdownStarted)
            {
                return false;
            }

            // A disposed chat form cannot be moved or measured, so the workspace is treated as not
            // arrangeable.
            if (includeChat && (chatForm == null || chatForm.IsDisposed))
            {
                return false;
            }

            return true;
        }

        private static void Application_Idle(object sender, EventArgs e)
        {
            // A copied array is used because attaching applies saved bounds to forms, and the live
            // OpenForms collection must not change while it is being walked.
            Form[] forms = GetOpenFormSnapshot();
            for (int index = 0; index < forms.Length; index++)
            {
                // Forms already in TrackedForms or otherwise untrackable are skipped inside
                // AttachFormLayoutPersistence, so each form is attached once even though Idle
                // fires often.
                AttachFormLayoutPersistence(forms[index]);
            }
        }

        private static void AttachFormLayoutPersistence(Form form)
        {
            if (!CanTrackForm(form) || TrackedForms.Contains(form))
            {
                return;
            }

            // The form is recorded before its bounds are applied, so it is never attached twice.
            TrackedForms.Add(form);
            // Saved bounds are applied once, at attach time, and not on later Idle passes.
            ApplySavedFormLayout(form);
            form.FormClosing += PersistentForm_FormClosing;
            form.FormClosed += PersistentForm_FormClosed;
        }

        private static void AttachWindowLayoutPersistence(Window window)
        {
            if (window == null || TrackedWindows.Contains(window))
            {
                return;
            }

            TrackedWindows.Add(window);
            // Saved bounds are applied once, when the window is first tracked.
            ApplySavedWindowLayout(window);
            window.Closing += PersistentWindow_Closing;
            window.Closed += PersistentWindow_Closed;
        }

        private static void PersistentWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Bounds and the open flag are captured in Closing, while the window still reports its
            // final size and state.
            bool isOpenAfterClosing = IsWindowOpenAfterClosing();
            SaveWindowLayout(sender as Window, isOpenAfterClosing);
        }

        private static void PersistentWindow_Closed(object sender, EventArgs e)
        {
            Window window = sender as Window;
            if (window == null)
            {
                return;
            }

            // Handlers are removed and the entry is dropped after close, so a closed window is not
            // held by the static set.
            window.Closing -= PersistentWindow_Closing;
            window.Closed -= PersistentWindow_Closed;
            TrackedWindows.Remove(window);
        }

        private static bool IsWindowOpenAfterClosing()
        {
            Window mainForm = AppServices.main_form;
            // Returns true only while the main form is disposing or its dispatcher is shutting
            // down, so windows closed as part of application exit are recorded as still open,
            // while windows the user closes earlier are recorded as closed.
            return mainForm != null && (AppServices.main_form.Disposing || mainForm.Dispatcher.HasShutdownStarted);
        }

        private static bool CanTrackForm(Form form)
        {
            if (form == null || form.IsDisposed)
            {
                return false;
            }

            // A form whose handle belongs to another thread is not tracked, because reading or
            // setting its bounds from here would be a cross-thread call.
            if (form.InvokeRequired)
            {
                return false;
            }

            // Types without a full name give an empty key and cannot be stored.
            return GetFormLayoutKey(form).Length > 0;
        }

        private static Form[] GetOpenFormSnapshot()
        {
            List<Form> forms = new List<Form>();
            foreach (Form form in System.Windows.Forms.Application.OpenForms)
            {
                forms.Add(form);
            }

            return forms.ToArray();
        }

        private static void PersistentForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only a user close marks the form as closed; closes caused by application exit,
            // Windows shutdown or an owner closing leave it marked open so it can be reopened next
            // time.
            bool isOpenAfterClosing = IsFormOpenAfterClosing(e.CloseReason);
            SaveFormLayout(sender as Form, isOpenAfterClosing);
        }

        private static void PersistentForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            Form form = sender as Form;
            if (form == null)
            {
                return;
            }

            // Handlers are detached after close so the static set does not keep the disposed form
            // alive.
            form.FormClosing -= PersistentForm_FormClosing;
            form.FormClosed -= PersistentForm_FormClosed;
            TrackedForms.Remove(form);
        }

        private static void ApplySavedFormLayout(Form form)
        {
            if (form == null || form.IsDisposed)
            {
                return;
            }

            SavedFormLayout layout;
            if (!TryLoadSavedFormLayout(GetFormLayoutKey(form), out layout))
            {
                return;
            }

            if (!IsSavedFormLayoutUsable(layout))
            {
                return;
            }

            // Bounds are set in the normal state first and maximizing happens afterwards, so
            // un-maximizing later returns to the saved bounds.
            SetFormBounds(form, layout.Bounds);
            if (layout.WindowState == FormWindowState.Maximized)
            {
                form.WindowState = FormWindowState.Maximized;
            }
        }

        private static void ApplySavedWindowLayout(Window window)
        {
            if (window == null)
            {
                return;
            }

            SavedFormLayout layout;
            if (!TryLoadSavedFormLayout(GetFormLayoutKey(window.GetType()), out layout))
            {
                return;
            }

            if (!IsSavedFormLayoutUsable(layout))
            {
                return;
            }

            // Bounds are applied in the normal state before maximizing, so restoring the window
            // later returns to these bounds.
            SetWindowBounds(window, layout.Bounds);
            if (layout.WindowState == FormWindowState.Maximized)
            {
                window.WindowState = WindowState.Maximized;
            }
        }

        private static void SaveFormLayout(Form form, bool isOpen)
        {
            if (!CanTrackForm(form))
            {
                return;
            }

            string key = GetFormLayoutKey(form);
            SavedFormLayout layout = new SavedFormLayout
            {
                Bounds = GetFormBounds(form),
                WindowState = GetSavedWindowState(form),
                IsOpen = isOpen
            };

            // When the current bounds fail the size or on-screen check, the existing bounds are
            // kept and only the open flag is updated.
            if (!IsSavedFormLayoutUsable(layout))
            {
                UpdateSavedFormOpenState(key, isOpen);
                return;
            }

            TrySaveFormLayout(key, layout);
        }

        private static void SaveWindowLayout(Window window, bool isOpen)
        {
            if (window == null)
            {
                return;
            }

            string key = GetFormLayoutKey(window.GetType());
            SavedFormLayout layout = new SavedFormLayout
            {
                Bounds = GetWindowBounds(window),
                WindowState = window.WindowState == WindowState.Maximized ? FormWindowState.Maximized : FormWindowState.Normal,
                IsOpen = isOpen
            };
            // Unusable bounds do not overwrite an older entry; only the open flag is changed then.
            if (IsSavedFormLayoutUsable(layout))
            {
                TrySaveFormLayout(key, layout);
                return;
            }

            UpdateSavedFormOpenState(key, isOpen);
        }

        private static bool IsFormOpenAfterClosing(CloseReason closeReason)
        {
            return closeReason != CloseReason.UserClosing;
        }

        private static void UpdateSavedFormOpenState(string key, bool isOpen)
        {
            SavedFormLayout layout;
            // No entry means nothing is written, so an open flag is never stored without bounds.
            if (!TryLoadSavedFormLayout(key, out layout))
            {
                return;
            }

            // The loaded entry keeps its bounds and window state; only the flag changes before the
            // whole file is rewritten.
            layout.IsOpen = isOpen;
            TrySaveFormLayout(key, layout);
        }

        private static FormWindowState GetSavedWindowState(Form form)
        {
            if (form.WindowState == FormWindowState.Maximized)
            {
                return FormWindowState.Maximized;
            }

            return FormWindowState.Normal;
        }

        private static void ApplySavedLayout(Window mainForm, Form chatForm, SavedWorkspaceLayout layout)
        {
            // The chat form is positioned first, then the main window; SolidWorks moves only when
            // the saved layout held its bounds.
            SetFormBounds(chatForm, layout.ChatBounds);
            SetWindowBounds(mainForm, layout.MainBounds);
            if (layout.HasSolidWorksBounds)
            {
                SolidWorksConnectionService.TrySetWindowBounds(layout.SolidWorksBounds);
            }
        }

        private static int GetChatWidth(Rectangle screenArea)
        {
            // The chat never goes below 320 px, prefers 420 px, and is capped by half the screen
            // and by the room left after 720 px of work area. For a 1000 px area: maximum max(320,
            // 280) = 320, half 500, preferred min(420, 320) = 320, result 320.
            int maximumChatWidth = Math.Max(MinimumChatWidth, screenArea.Width - MinimumWorkAreaWidth);
            int halfWidth = Math.Max(MinimumChatWidth, screenArea.Width / 2);
            int preferredChatWidth = Math.Min(PreferredChatWidth, Math.Min(maximumChatWidth, halfWidth));
            return Math.Max(MinimumChatWidth, preferredChatWidth);
        }

        private static Rectangle GetRightPanelBounds(Rectangle screenArea, int panelWidth)
        {
            // The panel is flush with the right edge and spans the full working-area height.
            return new Rectangle(
                screenArea.Right - panelWidth,
                screenArea.Top,
                panelWidth,
                screenArea.Height);
        }

        private static Rectangle GetRemainingWorkBounds(Rectangle screenArea, int panelWidth)
        {
            // Gives the strip left of the right panel; for a 1920 px area and a 420 px panel, the
            // strip is 1500 px wide.
            return new Rectangle(screenArea.Left, screenArea.Top, screenArea.Width - panelWidth, screenArea.Height);
        }

        private static Rectangle GetSolidWorksBounds(Rectangle workBounds)
        {
            // SolidWorks takes the top half, rounded down by integer division, and
            // GetMainFormBounds gives the main window the remaining bottom part.
            return new Rectangle(workBounds.Left, workBounds.Top, workBounds.Width, workBounds.Height / 2);
        }

        private static void ApplyDefaultWorkBounds(Window mainForm, Rectangle workBounds)
        {
            // With the main window hidden, SolidWorks gets the whole work area instead of half of
            // it.
            if (!mainForm.IsVisible)
            {
                SolidWorksConnectionService.TrySetWindowBounds(workBounds);
                return;
            }

            SetWindowBounds(mainForm, GetMainFormBounds(workBounds));
            SolidWorksConnectionService.TrySetWindowBounds(GetSolidWorksBounds(workBounds));
        }

        private static Rectangle GetMainFormBounds(Rectangle workBounds)
        {
            // For a 1041 px height, SolidWorks gets 520 px on top and the main window starts 520
            // px lower with the remaining 521 px, so the two halves meet without a gap.
            int solidWorksHeight = workBounds.Height / 2;
            return new Rectangle(workBounds.Left, workBounds.Top + solidWorksHeight, workBounds.Width, workBounds.Height - solidWorksHeight);
        }

        private static void SetFormBounds(Form form, Rectangle bounds)
        {
            if (form == null || form.IsDisposed)
            {
                return;
            }

            // Manual start position keeps WinForms from moving the form to its own start location
            // when it is shown after these bounds are set.
            form.StartPosition = FormStartPosition.Manual;
            // Bounds are meant for the normal state, so a maximized or minimized form is restored
            // first, before the new bounds are assigned.
            if (form.WindowState != FormWindowState.Normal)
            {
                form.WindowState = FormWindowState.Normal;
            }

            form.Bounds = bounds;
        }

        private static Rectangle GetFormBounds(Form form)
        {
            if (form.WindowState != FormWindowState.Normal)
            {
                // RestoreBounds holds the normal-state rectangle while the form is maximized or
                // minimized, so the saved size does not become the full screen.
                return form.RestoreBounds;
            }

            return form.Bounds;
        }

        private static void SetWindowBounds(Window window, Rectangle bounds)
        {
            if (window == null)
            {
                return;
            }

            // Saved rectangles are in screen pixels and WPF positions in device-independent units,
            // so each value is divided by the scale; at 1.25, a 420 px width becomes 336 units.
            double scale = GetWindowScale(window);
            // The window is made Normal first so the assigned position and size describe the
            // window as shown rather than a maximized one.
            if (window.WindowState != WindowState.Normal)
            {
                window.WindowState = WindowState.Normal;
            }

            window.Left = bounds.Left / scale;
            window.Top = bounds.Top / scale;
            window.Width = bounds.Width / scale;
            window.Height = bounds.Height / scale;
        }

        private static Rectangle GetWindowBounds(Window window)
        {
            double scale = GetWindowScale(window);
            Rect workspaceBounds = window.WindowState == WindowState.Normal
                ? new Rect(window.Left, window.Top, window.Width, window.Height)
                : window.RestoreBounds;
            // Rounding instead of truncation keeps a save, apply and save cycle stable; 336 units
            // at scale 1.25 give exactly 420 px again.
            int bx = (int)Math.Round(workspaceBounds.Left * scale);
            int by = (int)Math.Round(workspaceBounds.Top * scale);
            int bw = (int)Math.Round(workspaceBounds.Width * scale);
            int bh = (int)Math.Round(workspaceBounds.Height * scale);
            return new Rectangle(bx, by, bw, bh);
        }

        private static double GetWindowScale(Window window)
        {
            DpiScale dpi = VisualTreeHelper.GetDpi(window);
            // Only the horizontal scale is read and used for both axes; a non-positive value falls
            // back to 1, meaning no scaling.
            return dpi.DpiScaleX > 0 ? dpi.DpiScaleX : 1;
        }

        /// <summary>
        /// Main bounds are always required, chat bounds only when chat is part of the layout, and
        /// SolidWorks bounds only when the layout claims to have them.
        /// </summary>
        private static bool IsSavedLayoutUsable(SavedWorkspaceLayout layout, bool includeChat)
        {
            if (!IsUsableBounds(layout.MainBounds))
            {
                return false;
            }

            if (includeChat && !IsUsableBounds(layout.ChatBounds))
            {
                return false;
            }

            if (layout.HasSolidWorksBounds && !IsUsableBounds(layout.SolidWorksBounds))
            {
                return false;
            }

            return true;
        }

        private static bool IsUsableBounds(Rectangle bounds)
        {
            // Rectangles under 100 px on either side are rejected, which also rejects the empty
            // rectangle written for missing chat or SolidWorks bounds.
            if (bounds.Width < 100 || bounds.Height < 100)
            {
                return false;
            }

            // A rectangle counts as visible if it overlaps any working area, so a layout saved on
            // a monitor that is no longer attached falls back to defaults.
            Screen[] screens = Screen.AllScreens;
            for (int index = 0; index < screens.Length; index++)
            {
                if (screens[index].WorkingArea.IntersectsWith(bounds))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool IsSavedFormLayoutUsable(SavedFormLayout layout)
        {
            if (layout == null)
            {
                return false;
            }

            return IsUsableBounds(layout.Bounds);
        }

        private static bool TryLoadSavedFormLayout(string key, out SavedFormLayout layout)
        {
            layout = null;
            Dictionary<string, SavedFormLayout> layouts;
            if (!TryLoadSavedFormLayouts(out layouts))
            {
                return false;
            }

            // Keys are matched with ordinal case, exactly as the type full names were written.
            return layouts.TryGetValue(key, out layout);
        }

        private static bool TrySaveFormLayout(string key, SavedFormLayout layout)
        {
            Dictionary<string, SavedFormLayout> layouts;
            if (!TryLoadSavedFormLayouts(out layouts))
            {
                // When the file cannot be read, saving starts from an empty set, so the rewritten
                // file holds only this entry.
                layouts = new Dictionary<string, SavedFormLayout>(StringComparer.Ordinal);
            }

            layouts[key] = layout;
            return TryWriteSavedFormLayouts(layouts);
        }

        private static bool TryLoadSavedFormLayouts(out Dictionary<string, SavedFormLayout> layouts)
        {
            // A missing file counts as a successful load with no entries, unlike read errors,
            // which return false.
            layouts = new Dictionary<string, SavedFormLayout>(StringComparer.Ordinal);
            string layoutFilePath = GetFormLayoutFilePath();
            if (!File.Exists(layoutFilePath))
            {
                return true;
            }

            try
            {
                string[] lines = File.ReadAllLines(layoutFilePath);
                for (int index = 0; index < lines.Length; index++)
                {
                    // Lines that fail to parse are skipped one by one, and a repeated key keeps
                    // its last line.
                    LoadFormLayoutLine(layouts, lines[index]);
                }
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        private static void LoadFormLayoutLine(
            Dictionary<string, SavedFormLayout> layouts,
            string line
        )
        {
            string key;
            SavedFormLayout layout;
            if (TryParseFormLayoutLine(line, out key, out layout))
            {
                layouts[key] = layout;
            }
        }

        private static bool TryWriteSavedFormLayouts(Dictionary<string, SavedFormLayout> layouts)
        {
            try
            {
                // The application data folder may not exist yet on a first save; CreateDirectory
                // does nothing when it already exists.
                Directory.CreateDirectory(GetLayoutFolderPath());
                File.WriteAllLines(GetFormLayoutFilePath(), CreateFormLayoutLines(layouts));
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        private static string[] CreateFormLayoutLines(Dictionary<string, SavedFormLayout> layouts)
        {
            List<string> keys = new List<string>(layouts.Keys);
            // Sorting the keys makes the file contents the same for the same entries, whatever
            // order the dictionary holds them in.
            keys.Sort(StringComparer.Ordinal);
            List<string> lines = new List<string>();
            for (int index = 0; index < keys.Count; index++)
            {
                string key = keys[index];
                lines.Add(FormatFormLayoutLine(key, layouts[key]));
            }
            return lines.ToArray();
        }

        private static bool TryParseFormLayoutLine(
            string line,
            out string key,
            out SavedFormLayout layout
        )
        {
            key = "";
            layout = null;
            // A line looks like "Type.Name|10,20,800,600|Maximized|True"; the fourth part is
            // optional, and three-part lines load with IsOpen false.
            string[] parts = (line ?? "").Split('|');
            if (parts.Length < 3 || parts.Length > 4)
            {
                return false;
            }

            Rectangle bounds;
            FormWindowState windowState;
            bool isOpen = false;
            if (!TryParseBoundsValue(parts[1], out bounds))
            {
                return false;
            }

            if (!TryParseWindowState(parts[2], out windowState))
            {
                return false;
            }

            // A fourth part that is not "True" or "False" rejects the whole line rather than
            // defaulting the flag.
            if (parts.Length == 4 && !bool.TryParse(parts[3], out isOpen))
            {
                return false;
            }

            key = parts[0];
            layout = new SavedFormLayout
            {
                Bounds = bounds,
                WindowState = windowState,
                IsOpen = isOpen
            };
            // An empty key before the first '|' rejects the line even when the rest parsed.
            return key.Length > 0;
        }

        private static bool TryParseWindowState(string value, out FormWindowState state)
        {
            state = FormWindowState.Normal;
            try
            {
                // Enum.Parse also accepts numeric text, but only Normal and Maximized pass, so a
                // saved Minimized state or any other value rejects the line.
                object parsedState = Enum.Parse(typeof(FormWindowState), value);
                state = (FormWindowState)parsedState;
                // The state is assigned before this check, so on a false result the out value may
                // hold a rejected state; callers ignore it on failure.
                return state == FormWindowState.Normal || state == FormWindowState.Maximized;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        private static string FormatFormLayoutLine(string key, SavedFormLayout layout)
        {
            return key + "|" +
                FormatBounds(layout.Bounds) + "|" +
                layout.WindowState.ToString() + "|" +
                layout.IsOpen.ToString();
        }

        private static string GetFormLayoutKey(Form form)
        {
            return GetFormLayoutKey(form.GetType());
        }

        private static string GetFormLayoutKey(Type type)
        {
            // A null type or a type without a full name yields an empty key, which CanTrackForm
            // treats as not trackable.
            return type == null ? "" : type.FullName ?? "";
        }

        private static bool TryLoadSavedLayout(
            bool includeChat,
            bool isMainWindowVisible,
            out SavedWorkspaceLayout layout
        )
        {
            layout = null;
            string layoutFilePath = GetLayoutFilePath(includeChat, isMainWindowVisible);
            // Unlike the form layout loader, a missing file is reported as failure here, which
            // sends callers to the default layout.
            if (!File.Exists(layoutFilePath))
            {
                return false;
            }

            try
            {
                string[] lines = File.ReadAllLines(layoutFilePath);
                return TryParseLayout(lines, out layout);
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        private static bool TrySaveLayout(
            SavedWorkspaceLayout layout,
            bool includeChat,
            bool isMainWindowVisible
        )
        {
            try
            {
                Directory.CreateDirectory(GetLayoutFolderPath());
                File.WriteAllLines(
                    GetLayoutFilePath(includeChat, isMainWindowVisible),
                    CreateLayoutLines(layout)
                );
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        private static bool TryDeleteSavedLayout(bool includeChat, bool isMainWindowVisible)
        {
            try
            {
                string layoutFilePath = GetLayoutFilePath(includeChat, isMainWindowVisible);
                if (File.Exists(layoutFilePath))
                {
                    // A file that does not exist is not an error; reset then still reports
                    // success.
                    File.Delete(layoutFilePath);
                }
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        private static bool TryParseLayout(string[] lines, out SavedWorkspaceLayout layout)
        {
            layout = new SavedWorkspaceLayout();
            Dictionary<string, string> values = ParseKeyValues(lines);
            // The main window's bounds are stored under "main", the same text as
            // MainCatalogSummaryViewKey.
            if (!TryParseBounds(values, MainCatalogSummaryViewKey, out layout.MainBounds))
            {
                return false;
            }

            // Chat bounds must parse even in a main-only layout; they are written as zeros there,
            // which parse, and IsSavedLayoutUsable then ignores them.
            if (!TryParseBounds(values, "chat", out layout.ChatBounds))
            {
                return false;
            }

            bool hasSolidWorksBounds;
            // A missing or unreadable "hasSolidWorks" value counts as false.
            bool.TryParse(GetValue(values, "hasSolidWorks"), out hasSolidWorksBounds);
            // If the flag is true but the bounds do not parse, the layout still loads, just
            // without SolidWorks bounds.
            layout.HasSolidWorksBounds = hasSolidWorksBounds &&
                TryParseBounds(values, SolidWorksCatalogSummaryViewKey, out layout.SolidWorksBounds);
            return true;
        }

        private sealed class SavedFormLayout
        {
            public Rectangle Bounds;
            public FormWindowState WindowState;
            public bool IsOpen;
        }

        private static Dictionary<string, string> ParseKeyValues(string[] lines)
        {
            // Keys compare without case, so "Main=" and "main=" name the same entry.
            Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (lines == null)
            {
                return values;
            }

            for (int index = 0; index < lines.Length; index++)
            {
                string line = lines[index];
                // Only the first '=' splits the line, so a value may itself contain '='; lines
                // without a separator or with an empty key are skipped.
                int separatorIndex = line == null ? -1 : line.IndexOf('=');
                if (separatorIndex <= 0)
                {
                    continue;
                }

                // A key that appears twice keeps the value from its later line.
                values[line.Substring(0, separatorIndex)] = line.Substring(separatorIndex + 1);
            }

            return values;
        }

        private static string[] CreateLayoutLines(SavedWorkspaceLayout layout)
        {
            return new string[]
            {
                "main=" + FormatBounds(layout.MainBounds),
                "chat=" + FormatBounds(layout.ChatBounds),
                "hasSolidWorks=" + layout.HasSolidWorksBounds,
                "solidWorks=" + FormatBounds(layout.SolidWorksBounds)
            };
        }

        private sealed class SavedWorkspaceLayout
        {
            public Rectangle MainBounds;
            public Rectangle ChatBounds;
            public bool HasSolidWorksBounds;
            public Rectangle SolidWorksBounds;
        }

        private static bool TryParseBounds(
            Dictionary<string, string> values,
            string key,
            out Rectangle bounds
        )
        {
            return TryParseBoundsValue(GetValue(values, key), out bounds);
        }

        private static bool TryParseBoundsValue(string value, out Rectangle bounds)
        {
            bounds = Rectangle.Empty;
            // Exactly four comma-separated integers are required, in the order x, y, width, height
            // as written by FormatBounds.
            string[] parts = (value ?? "").Split(',');
            if (parts.Length != 4)
            {
                return false;
            }

            int x;
            if (!TryParseInt(parts[0], out x))
            {
                return false;
            }

            int y;
            if (!TryParseInt(parts[1], out y))
            {
                return false;
            }

            int width;
            if (!TryParseInt(parts[2], out width))
            {
                return false;
            }

            int height;
            if (!TryParseInt(parts[3], out height))
            {
                return false;
            }

            bounds = new Rectangle(x, y, width, height);
            return true;
        }

        private static bool TryParseInt(string value, out int result)
        {
            // Invariant culture matches FormatBounds, so files read the same under any user
            // locale; negative coordinates from monitors left of or above the primary are
            // accepted.
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
        }

        private static string FormatBounds(Rectangle bounds)
        {
            // Invariant formatting keeps the integers free of locale-specific characters, so
            // TryParseBoundsValue can read them back.
            return string.Format(
                CultureInfo.InvariantCulture,
                "{0},{1},{2},{3}",
                bounds.X,
                bounds.Y,
                bounds.Width,
                bounds.Height
            );
        }

        private static string GetValue(Dictionary<string, string> values, string key)
        {
            string value;
            if (!values.TryGetValue(key, out value))
            {
                // A missing key gives an empty string, which every parser here rejects or treats
                // as false.
                return "";
            }
            return value;
        }

        private static string GetLayoutFolderPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RALROTO-2");
        }

        private static string GetLayoutFilePath(bool includeChat, bool isMainWindowVisible)
        {
            return Path.Combine(GetLayoutFolderPath(), GetLayoutFileName(includeChat, isMainWindowVisible));
        }

        private static string GetLayoutFileName(bool includeChat, bool isMainWindowVisible)
        {
            // Visibility is checked first, so a hidden main window uses one file whether or not
            // chat is part of the layout.
            if (!isMainWindowVisible)
            {
                return HiddenMainWorkspaceLayoutFileName;
            }

            if (!includeChat)
            {
                return MainWorkspaceLayoutFileName;
            }

            return ChatWorkspaceLayoutFileName;
        }

        private static string GetFormLayoutFilePath()
        {
            return Path.Combine(GetLayoutFolderPath(), FormLayoutFileName);
        }

        public static StandardProductsSummaryViewMode GetStandardProductsSummaryView(
            bool isSolidWorksCatalog
        )
        {
            Dictionary<string, string> values;
            if (!TryLoadStandardProductsSummaryViews(out values))
            {
                // A missing or unreadable file gives Full, and so does a missing key or unknown
                // value below.
                return StandardProductsSummaryViewMode.Full;
            }

            StandardProductsSummaryViewMode viewMode;
            string summaryViewKey = GetSummaryViewKey(isSolidWorksCatalog);
            if (!TryParseStandardProductsSummaryView(GetValue(values, summaryViewKey), out viewMode))
            {
                return StandardProductsSummaryViewMode.Full;
            }

            return viewMode;
        }

        public static bool SaveStandardProductsSummaryView(
            bool isSolidWorksCatalog,
            StandardProductsSummaryViewMode viewMode
        )
        {
            // Undefined numeric enum values are refused so they are never written to the file.
            if (!Enum.IsDefined(typeof(StandardProductsSummaryViewMode), viewMode))
            {
                return false;
            }

            Dictionary<string, string> values;
            if (!TryLoadStandardProductsSummaryViews(out values))
            {
                // A fresh dictionary is used when the file is missing or unreadable, so the other
                // catalog's stored mode falls back to Full on save.
                values = new Dictionary<string, string>();
            }

            // Only one catalog's mode changes; CreateStandardProductsSummaryViewLines writes both
            // keys back.
            values[GetSummaryViewKey(isSolidWorksCatalog)] = viewMode.ToString();
            return TrySaveStandardProductsSummaryViews(values);
        }

        private static bool TryLoadStandardProductsSummaryViews(out Dictionary<string, string> values)
        {
            values = new Dictionary<string, string>();
            string layoutFilePath = GetStandardProductsSummaryViewFilePath();
            if (!File.Exists(layoutFilePath))
            {
                // A missing file is reported as failure here, so the getter returns its Full
                // default.
                return false;
            }

            try
            {
                values = ParseKeyValues(File.ReadAllLines(layoutFilePath));
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        private static bool TrySaveStandardProductsSummaryViews(Dictionary<string, string> values)
        {
            try
            {
                Directory.CreateDirectory(GetLayoutFolderPath());
                File.WriteAllLines(
                    GetStandardProductsSummaryViewFilePath(),
                    CreateStandardProductsSummaryViewLines(values)
                );
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        private static string[] CreateStandardProductsSummaryViewLines(
            Dictionary<string, string> values
        )
        {
            // Both lines are always written, and any missing or invalid stored value is normalised
            // to Full.
            return new string[]
            {
                "main=" + GetSummaryViewValue(values, MainCatalogSummaryViewKey),
                "solidWorks=" + GetSummaryViewValue(values, SolidWorksCatalogSummaryViewKey)
            };
        }

        private static string GetSummaryViewValue(
            Dictionary<string, string> values,
            string key
        )
        {
            StandardProductsSummaryViewMode viewMode;
            if (!TryParseStandardProductsSummaryView(GetValue(values, key), out viewMode))
            {
                return StandardProductsSummaryViewMode.Full.ToString();
            }

            return viewMode.ToString();
        }

        private static bool TryParseStandardProductsSummaryView(
            string value,
            out StandardProductsSummaryViewMode viewMode
        )
        {
            // Parsing ignores case, and the IsDefined check rejects numeric text that does not
            // name a defined mode.
            return Enum.TryParse(value, true, out viewMode) &&
                Enum.IsDefined(typeof(StandardProductsSummaryViewMode), viewMode);
        }

        private static string GetSummaryViewKey(bool isSolidWorksCatalog)
        {
            return isSolidWorksCatalog ? SolidWorksCatalogSummaryViewKey : MainCatalogSummaryViewKey;
        }

        private static string GetStandardProductsSummaryViewFilePath()
        {
            return Path.Combine(GetLayoutFolderPath(), StandardProductsSummaryViewLayoutFileName);
        }

        public static void ApplyStandardProductsWorkspaceLayout(Window catalogWindow)
        {
            if (catalogWindow == null)
            {
                return;
            }

            SavedStandardProductsWorkspaceLayout layout;
            // A saved layout is applied only if the catalog rectangle, and the SolidWorks
            // rectangle when present, are usable.
            if (TryLoadStandardProductsWorkspaceLayout(out layout) && IsStandardProductsWorkspaceLayoutUsable(layout))
            {
                ApplyStandardProductsWorkspaceLayout(catalogWindow, layout);
                return;
            }

            ApplyDefaultStandardProductsWorkspaceLayout(catalogWindow);
        }

        public static bool SaveCurrentStandardProductsWorkspaceLayout(Window catalogWindow)
        {
            if (catalogWindow == null)
            {
                return false;
            }

            SavedStandardProductsWorkspaceLayout layout = new SavedStandardProductsWorkspaceLayout
            {
                CatalogBounds = GetWindowBounds(catalogWindow)
            };
            // SolidWorks bounds are added only when SolidWorks is running and its window bounds
            // can be read.
            SetCurrentSolidWorksBounds(layout);
            // Unlike the main and chat save, this save refuses to write a layout whose bounds fail
            // the size or on-screen check.
            if (!IsStandardProductsWorkspaceLayoutUsable(layout))
            {
                return false;
            }
            return TrySaveStandardProductsWorkspaceLayout(layout);
        }

        public static bool ResetSavedStandardProductsWorkspaceLayout(Window catalogWindow)
        {
            // The return value reflects only the file deletion; defaults are applied regardless.
            bool isBestEffort = TryDeleteStandardProductsWorkspaceLayout();
            ApplyDefaultStandardProductsWorkspaceLayout(catalogWindow);
            return isBestEffort;
        }

        private static void ApplyDefaultStandardProductsWorkspaceLayout(Window catalogWindow)
        {
            if (catalogWindow == null)
            {
                return;
            }

            // The default layout uses the screen SolidWorks is on when its window can be read,
            // otherwise the catalog window's screen.
            Rectangle screenArea = GetStandardProductsWorkArea(catalogWindow);
            // The catalog is as wide as its minimum width in pixels and sits on the right;
            // SolidWorks fills the rest to its left.
            int catalogWidth = GetStandardProductsWidth(screenArea, catalogWindow);
            SetWindowBounds(catalogWindow, GetRightPanelBounds(screenArea, catalogWidth));
            SetSolidWorksBounds(GetRemainingWorkBounds(screenArea, catalogWidth));
        }

        private static void ApplyStandardProductsWorkspaceLayout(
            Window catalogWindow,
            SavedStandardProductsWorkspaceLayout layout
        )
        {
            SetWindowBounds(catalogWindow, layout.CatalogBounds);
            // A layout saved while SolidWorks was not running leaves SolidWorks where it is.
            if (!layout.HasSolidWorksBounds)
            {
                return;
            }
            SetSolidWorksBounds(layout.SolidWorksBounds);
        }

        private static void SetCurrentSolidWorksBounds(SavedStandardProductsWorkspaceLayout layout)
        {
            // Checking that SolidWorks is running first means no bounds are read from a closed
            // application.
            if (!SolidWorksConnectionService.IsApplicationRunning())
            {
                return;
            }

            Rectangle solidWorksBounds;
            if (!SolidWorksConnectionService.TryGetWindowBounds(out solidWorksBounds))
            {
                return;
            }

            layout.HasSolidWorksBounds = true;
            layout.SolidWorksBounds = solidWorksBounds;
        }

        private static void SetSolidWorksBounds(Rectangle bounds)
        {
            if (!SolidWorksConnectionService.IsApplicationRunning())
            {
                return;
            }
            SolidWorksConnectionService.TrySetWindowBounds(bounds);
        }

        private static Rectangle GetStandardProductsWorkArea(Window catalogWindow)
        {
            Rectangle solidWorksBounds;
            if (
                SolidWorksConnectionService.IsApplicationRunning() &&
                SolidWorksConnectionService.TryGetWindowBounds(out solidWorksBounds)
            )
            {
                // Screen.FromRectangle picks the screen holding most of the SolidWorks window, so
                // the catalog opens beside it on that monitor.
                return Screen.FromRectangle(solidWorksBounds).WorkingArea;
            }

            return Screen.FromHandle(new WindowInteropHelper(catalogWindow).Handle).WorkingArea;
        }

        private static int GetStandardProductsWidth(Rectangle screenArea, Window catalogWindow)
        {
            double scale = GetWindowScale(catalogWindow);
            // MinWidth is in device-independent units; at scale 1.5, a MinWidth of 500 gives 750
            // px, rounded up so the window is not set below its minimum.
            int preferredWidth = (int)Math.Ceiling(catalogWindow.MinWidth * scale);
            // On a screen narrower than the catalog's minimum, the catalog takes the whole width
            // and the remaining strip for SolidWorks has zero width.
            return Math.Min(screenArea.Width, preferredWidth);
        }

        private static bool IsStandardProductsWorkspaceLayoutUsable(
            SavedStandardProductsWorkspaceLayout layout
        )
        {
            if (layout == null || !IsUsableBounds(layout.CatalogBounds))
            {
                return false;
            }

            // Without SolidWorks bounds, only the catalog rectangle has to be usable.
            if (!layout.HasSolidWorksBounds)
            {
                return true;
            }

            return IsUsableBounds(layout.SolidWorksBounds);
        }

        public static void SetSolidWorksPlacementBeforeCatalog()
        {
            // Stores null when SolidWorks is not running or its placement cannot be read, which
            // makes a later restore return false.
            _solidWorksPlacementBeforeCatalog = GetCurrentSolidWorksPlacement();
        }

        public static bool RestoreSolidWorksPlacementBeforeCatalog()
        {
            SolidWorksCatalogPlacement placement = _solidWorksPlacementBeforeCatalog;
            // The snapshot is cleared before any check, so each snapshot can be restored at most
            // once.
            _solidWorksPlacementBeforeCatalog = null;
            if (placement == null)
            {
                return false;
            }

            if (!SolidWorksConnectionService.IsApplicationRunning())
            {
                return false;
            }

            // Both the normal bounds and the window state are restored, so a SolidWorks window
            // maximized before the catalog opened returns maximized.
            return SolidWorksConnectionService.TrySetWindowPlacement(
                placement.NormalBounds,
                placement.WindowState
            );
        }

        private static SolidWorksCatalogPlacement GetCurrentSolidWorksPlacement()
        {
            if (!SolidWorksConnectionService.IsApplicationRunning())
            {
                return null;
            }

            Rectangle normalBounds;
            SolidWorksWindowState windowState;
            if (
                !SolidWorksConnectionService.TryGetWindowPlacement(
                    out normalBounds,
                    out windowState
                )
            )
            {
                return null;
            }

            return new SolidWorksCatalogPlacement
            {
                NormalBounds = normalBounds,
                WindowState = windowState
            };
        }

        /// <summary>
        /// Holds the SolidWorks normal-state rectangle together with its window state, as read
        /// before the catalog rearranged it.
        /// </summary>
        private sealed class SolidWorksCatalogPlacement
        {
            public Rectangle NormalBounds;
            public SolidWorksWindowState WindowState;
        }

        /// <summary>
        /// Catalog bounds are always present; SolidWorks bounds count only when HasSolidWorksBounds
        /// is true.
        /// </summary>
        private sealed class SavedStandardProductsWorkspaceLayout
        {
            public Rectangle CatalogBounds;
            public bool HasSolidWorksBounds;
            public Rectangle SolidWorksBounds;
        }

        private static bool TryLoadStandardProductsWorkspaceLayout(
            out SavedStandardProductsWorkspaceLayout layout
        )
        {
            layout = null;
            string layoutFilePath = GetStandardProductsWorkspaceLayoutFilePath();
            // A missing file means no saved layout, and the caller then applies defaults.
            if (!File.Exists(layoutFilePath))
            {
                return false;
            }

            try
            {
                return TryParseStandardProductsWorkspaceLayout(
                    File.ReadAllLines(layoutFilePath),
                    out layout
                );
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        private static bool TryParseStandardProductsWorkspaceLayout(
            string[] lines,
            out SavedStandardProductsWorkspaceLayout layout
        )
        {
            layout = null;
            Dictionary<string, string> values = ParseKeyValues(lines);

            Rectangle catalogBounds;
            // The catalog rectangle is required; without it the file is treated as having no
            // layout.
            if (!TryParseBounds(values, "catalog", out catalogBounds))
            {
                return false;
            }

            bool hasSolidWorksBounds;
            bool.TryParse(GetValue(values, "hasSolidWorks"), out hasSolidWorksBounds);
            Rectangle solidWorksBounds = Rectangle.Empty;
            // Unlike the main workspace parser, a true flag with unparseable SolidWorks bounds
            // rejects the whole layout.
            if (
                hasSolidWorksBounds &&
                !TryParseBounds(values, SolidWorksCatalogSummaryViewKey, out solidWorksBounds)
            )
            {
                return false;
            }

            layout = new SavedStandardProductsWorkspaceLayout
            {
                CatalogBounds = catalogBounds,
                HasSolidWorksBounds = hasSolidWorksBounds,
                SolidWorksBounds = solidWorksBounds
            };
            return true;
        }

        private static bool TrySaveStandardProductsWorkspaceLayout(
            SavedStandardProductsWorkspaceLayout layout
        )
        {
            try
            {
                Directory.CreateDirectory(GetLayoutFolderPath());
                File.WriteAllLines(
                    GetStandardProductsWorkspaceLayoutFilePath(),
                    CreateStandardProductsWorkspaceLayoutLines(layout)
                );
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        private static string[] CreateStandardProductsWorkspaceLayoutLines(
            SavedStandardProductsWorkspaceLayout layout
        )
        {
            return new string[]
            {
                "catalog=" + FormatBounds(layout.CatalogBounds),
                "hasSolidWorks=" + layout.HasSolidWorksBounds,
                "solidWorks=" + FormatBounds(layout.SolidWorksBounds)
            };
        }

        private static bool TryDeleteStandardProductsWorkspaceLayout()
        {
            try
            {
                string layoutFilePath = GetStandardProductsWorkspaceLayoutFilePath();
                // A missing file is not an error, so reset reports success when nothing was saved.
                if (File.Exists(layoutFilePath))
                {
                    File.Delete(layoutFilePath);
                }
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        private static string GetStandardProductsWorkspaceLayoutFilePath()
        {
            return Path.Combine(GetLayoutFolderPath(), StandardProductsWorkspaceLayoutFileName);
        }
    }
}
