/*
 * Adapts a Profile's settings for editor controls. Numeric settings are exposed as double and
 * narrowed when written, each log switch maps to one Logs flag, and super-sampling maps to a 1.0
 * or 2.0 factor. Width and Height treat a stored zero as the primary display's current mode and
 * show that size. When the chosen size equals it, they store zeros again. Static members supply
 * the region, window-mode and maximum-size choices.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Launcher.ViewModels
{
    internal class ProfileViewModel : ViewModel<Profile>
    {
        public ProfileViewModel(Profile profile) : base(profile) {}

        /// <summary>
        /// Auto comes first. Union drops duplicates, so Auto appears only once even if it is among
        /// the installed regions.
        /// </summary>
        public static IEnumerable<Region> AvailableRegions { get { return new[] { Region.Auto }.Union(ClientInfo.InstalledRegions); } }
        public static IEnumerable<WindowMode> WindowModes { get { return (WindowMode[])System.Enum.GetValues(typeof(WindowMode)); } }

        public double MipMapLevel
        {
            get { return Model.MipMapLevel; }
            // The cast truncates toward zero, so 2.7 is stored as 2.
            set { Model.MipMapLevel = (int)value; }
        }

        public double UIScale
        {
            get { return Model.UIScale; }
            set { Model.UIScale = (float)value; }
        }

        public double Gamma
        {
            get { return Model.Gamma; }
            set { Model.Gamma = (float)value; }
        }

        public int Width
        {
            get
            {
                var v = Model.Width;
                // A stored width of zero or less reads as the primary display's current width.
                return v <= 0 ? Display.GetPrimaryDisplay().GetCurrentDisplayMode().Width : v;
            }
            set
            {
                var displaywidth = Display.GetPrimaryDisplay().GetCurrentDisplayMode().Width;
                var displayheight = Display.GetPrimaryDisplay().GetCurrentDisplayMode().Height;
                // Example on a 1920x1080 primary display: setting 1920 while Height reads 1080
                // stores 0x0. Setting 1600 stores 1600, and if the stored height was 0 it becomes
                // 1080, so both values are explicit.
                if (value == displaywidth && Height == displayheight)
                {
                    Model.Width = 0;
                    Model.Height = 0;
                }
                else
                {
                    Model.Width = value;
                    if (Model.Height == 0)
                        Model.Height = displayheight;
                }
            }
        }

        /// <summary>
        /// The widest current mode across all displays. First throws if no display is returned.
        /// </summary>
        public static int MaximumWidth { get { return (from d in Display.GetDisplays() let w = d.GetCurrentDisplayMode().Width orderby w descending select w).First(); } }

        public int Height
        {
            get {
                var v = Model.Height;
                return v <= 0 ? Display.GetPrimaryDisplay().GetCurrentDisplayMode().Height : v;
            }
            set
            {
                var displaywidth = Display.GetPrimaryDisplay().GetCurrentDisplayMode().Width;
                var displayheight = Display.GetPrimaryDisplay().GetCurrentDisplayMode().Height;
                // Mirrors the Width setter. Choosing the primary display's height while the width
                // matches it stores 0x0. Otherwise the height is stored, and a zero width is set
                // to the display's width.
                if (value == displayheight && Width == displaywidth)
                {
                    Model.Width = 0;
                    Model.Height = 0;
                }
                else
                {
                    Model.Height = value;
                    if (Model.Width == 0)
                        Model.Width = displaywidth;
                }
            }
        }

        public static int MaximumHeight { get { return (from d in Display.GetDisplays() let h = d.GetCurrentDisplayMode().Height orderby h descending select h).First(); } }
        /// <summary>
        /// Any factor above 1.0 reads as on. Writing replaces the factor with exactly 2.0 or 1.0.
        /// </summary>
        public bool SuperSampling { get { return Model.SuperSampling > 1.0f; } set { Model.SuperSampling = value ? 2.0f : 1.0f; } }
        /// <summary>
        /// Each setter sets or clears only its own flag and leaves the other log flags unchanged.
        /// </summary>
        public bool DebugLog { get { return Model.Logs.HasFlag(Logs.Debug); } set { if (value) Model.Logs |= Logs.Debug; else Model.Logs &= ~Logs.Debug; } }
        public bool ErrorLog { get { return Model.Logs.HasFlag(Logs.Error); } set { if (value) Model.Logs |= Logs.Error; else Model.Logs &= ~Logs.Error; } }
        public bool InputLog { get { return Model.Logs.HasFlag(Logs.Input); } set { if (value) Model.Logs |= Logs.Input; else Model.Logs &= ~Logs.Input; } }
        public bool IpcLog { get { return Model.Logs.HasFlag(Logs.Ipc); } set { if (value) Model.Logs |= Logs.Ipc; else Model.Logs &= ~Logs.Ipc; } }
    }
}
