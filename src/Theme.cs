/*
 * Holds the app's display settings (font, font size, image visibility and one of two color themes)
 * in a singleton created on first use, and pushes the chosen theme into application resources. The
 * private constructor builds the font list and the Black and White themes, then restores saved
 * choices through StorageHelper. A missing font falls back to the first entry, and a missing or
 * unknown theme name falls back to the first theme. Setting the font, size or image visibility
 * saves the value at once. Setting the color theme runs ApplyColorTheme, which recolors the shared
 * phone brushes, repaints the root frame, copies font settings to the ThemeLocator resource and
 * saves the theme name asynchronously.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Media;
using Microsoft.Phone.Shell;
using System.Windows;
using ElmeLin.ViewModels;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Phone.Reactive;
using System.Linq;
using System.Windows.Controls;

namespace ElmeLin
{
    /// <summary>
    /// A property bag describing one theme; every property is settable and nothing checks the
    /// values. ApplyColorTheme reads only IsLight and Name from it.
    /// </summary>
    public class ColorTheme
    {

        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Chooses which hardcoded brush colors ApplyColorTheme writes into the resources; the
        /// brushes of the theme itself do not take part in that step.
        /// </summary>
        public bool IsLight
        {
            get;
            set;
        }

        public Brush Foreground
        {
            get;
            set;
        }

        public Brush Background
        {
            get;
            set;
        }

        public Color ForegroundColor
        {
            get;
            set;
        }

        /// <summary>
        /// Not the same as Background: the Black theme's Background brush is pure black, but its
        /// BackgroundColor is (31,31,31), the same as its Chrome. White's is (221,221,221).
        /// </summary>
        public Color BackgroundColor
        {
            get;
            set;
        }

        public Brush Subtle
        {
            get;
            set;
        }


        public Brush Chrome
        {
            get;
            set;
        }

        public Brush Accent
        {
            get;
            set;
        }


        /// <summary>
        /// White in both built-in themes, including the light one.
        /// </summary>
        public Brush CommentsForeground
        {
            get;
            set;
        }


        /// <summary>
        /// The constructor does not set this, so it is null for both built-in themes.
        /// </summary>
        public Uri BackgroundImage
        {
            get;
            set;
        }
    }

    public class Theme : NotificationObject
    {
        static Theme _theme;

        /// <summary>
        /// Built on first read. The constructor reads Application.Current.Resources and
        /// StorageHelper, so the first read needs the application and its resources to exist. The
        /// internal setter lets code in the same assembly replace the instance.
        /// </summary>
        public static Theme Instance
        {
            get
            {
                if (_theme == null)
                {
                    _theme = new Theme();
                }
                return _theme;
            }
            internal set { _theme = value; }
        }


        Collection<string> _fonts;
        double _selectedFontSize;
        Collection<ColorTheme> _colorThemes;
        string _selectedFont;
        bool _showImage;
        ColorTheme _selectedColorTheme;


        private Theme()
        {
            _fonts = new Collection<string>();
            _fonts.Add("Segoe WP");
            _fonts.Add("DengXian");
            _fonts.Add("Microsoft MHei");
            _fonts.Add("Microsoft YaHei");

            _selectedFontSize = 24;

            // Init Color Themes
            _colorThemes = new Collection<ColorTheme>();

            // Black
            var black = new ColorTheme();
            black.IsLight = false;
            black.Background = new SolidColorBrush(Colors.Black);
            black.Foreground = new SolidColorBrush(Colors.White);
            black.ForegroundColor = Colors.White;
            black.BackgroundColor = Color.FromArgb(255, 31, 31, 31);

            // Both themes share the platform's accent brush object; the "as" cast leaves Accent
            // null if that resource is not a Brush.
            black.Accent = Application.Current.Resources["PhoneAccentBrush"] as Brush;
            black.Chrome = new SolidColorBrush(Color.FromArgb(255, 31, 31, 31));
            // Alpha 153 of 255 (60%) white. White's Subtle is 102 (40%) black; these match the
            // PhoneSubtleBrush values that ApplyColorTheme writes.
            black.Subtle = new SolidColorBrush(Color.FromArgb(153, 255, 255, 255));
            black.CommentsForeground = new SolidColorBrush(Colors.White);


            black.Name = "Black";
            // Added first, so Black is ColorThemes[0], the fallback whenever no valid theme name
            // is stored.
            this.ColorThemes.Add(black);

            // White
            var white = new ColorTheme();
            white.IsLight = true;
            white.Background = new SolidColorBrush(Colors.White);
            white.Foreground = new SolidColorBrush(Colors.Black);
            white.BackgroundColor = Color.FromArgb(255, 221, 221, 221);
            white.ForegroundColor = Colors.Black;

            white.Accent = Application.Current.Resources["PhoneAccentBrush"] as Brush;
            white.Chrome = new SolidColorBrush(Color.FromArgb(255, 221, 221, 221));
            white.Subtle = new SolidColorBrush(Color.FromArgb(102, 0, 0, 0));
            white.CommentsForeground = new SolidColorBrush(Colors.White);

            white.Name = "White";
            this.ColorThemes.Add(white);


            // Init Class Variables
            var font = StorageHelper.GetFont();
            // A null or empty saved font falls back to Fonts[0]. A saved name that is not in Fonts
            // is kept as it is.
            if (String.IsNullOrEmpty(font))
            {
                font = Fonts[0];
            }
            // The fields are assigned directly, so restoring does not write back to storage or
            // raise change notifications.
            _selectedFont = font;

            _selectedFontSize = StorageHelper.GetFontSize();

            // Restoring the selection does not apply it: resources change only when Apply or
            // ApplyColorTheme is called or SelectedColorTheme is set.
            var name = StorageHelper.GetTheme();
            // The match is a case-sensitive string.Equals, so a stored "black" matches neither
            // theme and falls back to Black.
            if (string.IsNullOrEmpty(name) || ColorThemes.Where(x => x.Name.Equals(name)).Count() == 0)
            {
                _selectedColorTheme = ColorThemes[0];
            }
            else
            {
                _selectedColorTheme = ColorThemes.Where(x => x.Name.Equals(name)).First();
            }

            _showImage = StorageHelper.GetShowImage();
        }

        public void ApplyColorTheme()
        {
            var theme = this.SelectedColorTheme;
            // Changes the Color of the existing SolidColorBrush objects in the resources instead
            // of replacing them, so elements already using those brushes change color. Each cast
            // throws if its key is missing or is not a SolidColorBrush. The values are fixed per
            // IsLight here, not taken from the theme's own brushes.
            if (theme.IsLight)
            {
                ((SolidColorBrush)Application.Current.Resources["PhoneForegroundBrush"]).Color = Colors.Black;
                ((SolidColorBrush)Application.Current.Resources["PhoneBackgroundBrush"]).Color = Colors.White;
                ((SolidColorBrush)Application.Current.Resources["PhoneSubtleBrush"]).Color = Color.FromArgb(102, 0, 0, 0);
                ((SolidColorBrush)Application.Current.Resources["PhoneChromeBrush"]).Color = Color.FromArgb(255, 221, 221, 221);
                ((SolidColorBrush)Application.Current.Resources["PhoneBorderBrush"]).Color = Color.FromArgb(153, 0, 0, 0);
                ((SolidColorBrush)Application.Current.Resources["PhoneDisabledBrush"]).Color = Color.FromArgb(77, 0, 0, 0);
                ((SolidColorBrush)Application.Current.Resources["PhoneContrastBackgroundBrush"]).Color = Color.FromArgb(222, 0, 0, 0);
                ((SolidColorBrush)Application.Current.Resources["PhoneContrastForegroundBrush"]).Color = Colors.White;
                ((SolidColorBrush)Application.Current.Resources["PhoneTextBoxBrush"]).Color = Color.FromArgb(38, 0, 0, 0);
                ((SolidColorBrush)Application.Current.Resources["PhoneTextBoxEditBackgroundBrush"]).Color = Color.FromArgb(0, 0, 0, 0);
                ((SolidColorBrush)Application.Current.Resources["PhoneTextBoxForegroundBrush"]).Color = Color.FromArgb(222, 0, 0, 0);
                ((SolidColorBrush)Application.Current.Resources["PhoneTextBoxEditBorderBrush"]).Color = Color.FromArgb(222, 0, 0, 0);
                ((SolidColorBrush)Application.Current.Resources["PhoneTextBoxSelectionForegroundBrush"]).Color = Colors.White;
                ((SolidColorBrush)Application.Current.Resources["PhoneTextCaretBrush"]).Color = Color.FromArgb(222, 0, 0, 0);

            }
            else
            {
                ((SolidColorBrush)Application.Current.Resources["PhoneForegroundBrush"]).Color = Colors.White;
                ((SolidColorBrush)Application.Current.Resources["PhoneBackgroundBrush"]).Color = Colors.Black;
                ((SolidColorBrush)Application.Current.Resources["PhoneSubtleBrush"]).Color = Color.FromArgb(153, 255, 255, 255);
                ((SolidColorBrush)Application.Current.Resources["PhoneChromeBrush"]).Color = Color.FromArgb(255, 31, 31, 31);
                ((SolidColorBrush)Application.Current.Resources["PhoneBorderBrush"]).Color = Color.FromArgb(191, 255, 255, 255);
                ((SolidColorBrush)Application.Current.Resources["PhoneDisabledBrush"]).Color = Color.FromArgb(102, 255, 255, 255);
                ((SolidColorBrush)Application.Current.Resources["PhoneContrastBackgroundBrush"]).Color = Colors.White;
                ((SolidColorBrush)Application.Current.Resources["PhoneContrastForegroundBrush"]).Color = Colors.Black;
                ((SolidColorBrush)Application.Current.Resources["PhoneTextBoxBrush"]).Color = Color.FromArgb(191, 255, 255, 255);
                ((SolidColorBrush)Application.Current.Resources["PhoneTextBoxEditBackgroundBrush"]).Color = Colors.White;
                ((SolidColorBrush)Application.Current.Resources["PhoneTextBoxForegroundBrush"]).Color = Colors.Black;
                ((SolidColorBrush)Application.Current.Resources["PhoneTextBoxEditBorderBrush"]).Color = Colors.White;
                ((SolidColorBrush)Application.Current.Resources["PhoneTextBoxSelectionForegroundBrush"]).Color = Colors.White;
                ((SolidColorBrush)Application.Current.Resources["PhoneTextCaretBrush"]).Color = Colors.Black;

            }


            // The frame gets new brushes chosen by IsLight. If the root visual is not a Frame, for
            // example before it has been set, this step is skipped.
            var frame = Application.Current.RootVisual as Frame;
            if (frame != null)
            {
                if (theme.IsLight)
                {
                    frame.Foreground = new SolidColorBrush(Colors.Black);
                    frame.Background = new SolidColorBrush(Colors.White);
                }
                else
                {
                    frame.Foreground = new SolidColorBrush(Colors.White);
                    frame.Background = new SolidColorBrush(Colors.Black);
                }
            }


            // Needs a ThemeLocator resource under this key: when the lookup yields null, the next
            // line throws NullReferenceException.
            ThemeLocator themelocator = Application.Current.Resources["ThemeLocator"] as ThemeLocator;
            themelocator.Font = SelectedFont;
            // This passes the value that the getter truncates to two decimals, not the stored
            // field.
            themelocator.FontSize = SelectedFontSize;
            themelocator.ShowImage = ShowImage;


            // ToAsync runs the save on a background scheduler, so this method returns before the
            // theme name is stored.
            new Action(() =>
            {
                StorageHelper.SetTheme(theme.Name);
            }).ToAsync().Invoke();
        }

        /// <summary>
        /// Does the same work as ApplyColorTheme. The static Apply overload below is a different
        /// method that touches only the frame.
        /// </summary>
        public void Apply()
        {
            ApplyColorTheme();
        }

        public Collection<string> Fonts
        {
            get { return _fonts; }
        }

        public double SelectedFontSize
        {
            // Truncates to two decimals on every read, for example 24.567 gives 2456.7, floored to
            // 2456, then 24.56. The field keeps full precision, and the setter compares against
            // that raw field.
            get { return Math.Floor(_selectedFontSize * 100) / 100; }
            set
            {
                // Saves right away and notifies, but ThemeLocator gets the new size only when
                // ApplyColorTheme next runs. The same holds for SelectedFont and ShowImage.
                if (_selectedFontSize != value)
                {
                    _selectedFontSize = value;
                    StorageHelper.SetFontSize(_selectedFontSize);
                    RaisePropertyChanged(() => SelectedFontSize);
                }
            }
        }

        public Collection<ColorTheme> ColorThemes
        {
            get { return _colorThemes; }
        }


        public string SelectedFont
        {
            get { return _selectedFont; }
            set
            {
                if (_selectedFont != value)
                {
                    _selectedFont = value;
                    StorageHelper.SetFont(_selectedFont);
                    RaisePropertyChanged(() => SelectedFont);
                }
            }
        }

        public bool ShowImage
        {
            get { return _showImage; }
            set
            {
                if (_showImage != value)
                {
                    _showImage = value;
                    StorageHelper.SetShowImage(_showImage);
                    RaisePropertyChanged(() => ShowImage);
                }
            }

        }

        public ColorTheme SelectedColorTheme
        {
            get
            {
                return _selectedColorTheme;
            }
            set
            {
                // A reference comparison, so assigning the theme that is already selected neither
                // reapplies nor saves. Saving the name happens inside ApplyColorTheme, not here.
                if (_selectedColorTheme != value)
                {
                    _selectedColorTheme = value;
                    RaisePropertyChanged(() => SelectedColorTheme);

                    ApplyColorTheme();
                }

            }
        }


        /// <summary>
        /// Sets only the root frame's brushes from the singleton's current theme, building the
        /// singleton if needed; resources and ThemeLocator are left as they are.
        /// </summary>
        internal static void Apply(IApplicationBar applicationBar)
        {

            var frame = Application.Current.RootVisual as Frame;
            if (frame != null)
            {
                if (Theme.Instance.SelectedColorTheme.IsLight)
                {
                    frame.Foreground = new SolidColorBrush(Colors.Black);
                    frame.Background = new SolidColorBrush(Colors.White);
                }
                else
                {
                    frame.Foreground = new SolidColorBrush(Colors.White);
                    frame.Background = new SolidColorBrush(Colors.Black);
                }
            }
        }
    }


}
