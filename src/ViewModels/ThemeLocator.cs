/*
 * Holds the app's bindable visual settings: fonts, brushes, a background image and an image
 * toggle. Each value starts from a field default and raises PropertyChanged through Prism's
 * NotificationObject when set, so elements bound to it restyle when a value is replaced.
 */
using System;
using System.Windows.Media;
using Microsoft.Practices.Prism.ViewModel;

namespace ElmeLin.ViewModels
{
    public class ThemeLocator : NotificationObject
    {
        private bool _showImage = false;
        /// <summary>
        /// Background, Chrome and BackgroundImage have no initializer and stay null until assigned,
        /// while the other values start from the defaults given here.
        /// </summary>
        private Uri _backgroundImage;
        private Brush _background;
        private Brush _chrome;
        /// <summary>
        /// Font stores the family name as a string and defaults to Segoe WP; FontSize defaults to
        /// 24.
        /// </summary>
        private string _font = "Segoe WP";
        private double _fontSize = 24;
        private Brush _foreground = new SolidColorBrush(Colors.White);
        /// <summary>
        /// An alpha of 191 out of 255 makes this white about 75 percent opaque.
        /// </summary>
        private Brush _textBox = new SolidColorBrush(Color.FromArgb(191, 0xFF, 0xFF, 0xFF));
        private Brush _textBoxForeground = new SolidColorBrush(Colors.Black);
        /// <summary>
        /// Each default brush is created per ThemeLocator instance, so separate instances never
        /// share brush objects.
        /// </summary>
        private Brush _accent = new SolidColorBrush(Colors.Blue);
        private Brush _subtle = new SolidColorBrush(Colors.Gray);

        private Brush _commentsForeground = new SolidColorBrush(Colors.White);
        public ThemeLocator()
        {
        }
        public string Font
        {
            get { return _font; }
            set
            {
                if (_font != value)
                {
                    _font = value;
                    this.RaisePropertyChanged(() => this.Font);
                }
            }
        }

        public double FontSize
        {
            get { return _fontSize; }
            set
            {
                // The comparison is an exact double comparison, so any different value, however
                // small the change, raises a notification.
                if (_fontSize != value)
                {
                    _fontSize = value;
                    this.RaisePropertyChanged(() => this.FontSize);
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
                    this.RaisePropertyChanged(() => this.ShowImage);
                }
            }
        }

        public Uri BackgroundImage
        {
            get { return _backgroundImage; }
            set
            {
                if (_backgroundImage != value)
                {
                    _backgroundImage = value;
                    this.RaisePropertyChanged(() => this.BackgroundImage);
                }
            }
        }

        public Brush Background
        {
            get { return _background; }
            set
            {
                // Brush does not overload equality, so this compares references: assigning a new
                // brush of the same color still raises a notification, while changing the color of
                // the current brush object raises none.
                if (_background != value)
                {
                    _background = value;
                    this.RaisePropertyChanged(() => this.Background);
                }
            }
        }

        public Brush Foreground
        {
            get { return _foreground; }
            set
            {
                if (_foreground != value)
                {
                    _foreground = value;
                    this.RaisePropertyChanged(() => this.Foreground);
                }
            }
        }

        public Brush TextBox
        {
            get
            {
                return _textBox;
            }
            // Unlike the other setters, TextBox and TextBoxForeground skip the equality check and
            // raise PropertyChanged on every assignment, even of the same brush.
            set
            {
                _textBox = value;
                this.RaisePropertyChanged(() => this.TextBox);
            }
        }

        public Brush TextBoxForeground
        {
            get
            {
                return _textBoxForeground;
            }
            set
            {
                _textBoxForeground = value;
                this.RaisePropertyChanged(() => this.TextBoxForeground);
            }
        }

        public Brush Accent
        {
            get { return _accent; }
            set
            {
                if (_accent != value)
                {
                    _accent = value;
                    this.RaisePropertyChanged(() => this.Accent);
                }
            }
        }

        public Brush Subtle
        {
            get { return _subtle; }
            set
            {
                if (_subtle != value)
                {
                    _subtle = value;
                    this.RaisePropertyChanged(() => this.Subtle);
                }
            }
        }

        /// <summary>
        /// Chrome has no default brush, so bindings get null until it is set.
        /// </summary>
        public Brush Chrome
        {
            get
            {
                return _chrome;
            }
            set
            {
                if (_chrome != value)
                {
                    _chrome = value;
                    this.RaisePropertyChanged(() => this.Chrome);
                }
            }
        }

        /// <summary>
        /// This starts as a brush separate from Foreground, so the two can be changed
        /// independently.
        /// </summary>
        public Brush CommentsForeground
        {
            get { return _commentsForeground; }
            set
            {
                if (_commentsForeground != value)
                {
                    _commentsForeground = value;
                    this.RaisePropertyChanged(() => this.CommentsForeground);
                }
            }
        }
    }
}
