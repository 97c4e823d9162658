/*
 * Image-with-caption control that passes left-button presses and releases on its image on as its
 * own MouseDown and MouseUp events. Each event carries the current caption and image source. Its
 * properties map straight onto the parts loaded from XAML: the text block, the image and the
 * border behind them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace Wellevio
{
    public class ImageWTEventArgs
    {
        public string Text { get; set; }

        public ImageSource Source { get; set; }
    }

    public delegate void ImageWTMouseUpEventHandler(object sender, ImageWTEventArgs e);

    public delegate void ImageWTMouseDownEventHandler(object sender, ImageWTEventArgs e);

    public partial class ImageWT : UserControl
    {
        public event ImageWTMouseUpEventHandler MouseUp;

        public event ImageWTMouseDownEventHandler MouseDown;

        /// <summary>
        /// Text and TextSize read and write the _Text block directly, so the text sent with each
        /// event is whatever the block shows at that moment.
        /// </summary>
        public string Text { get { return _Text.Text; } set { _Text.Text = value; } }

        public double TextSize { get { return _Text.FontSize; } set { _Text.FontSize = value; } }

        private Uri _ImageUri;
        /// <summary>
        /// Each set builds a new BitmapImage from the Uri, and the getter returns the stored Uri
        /// rather than the image's current source.
        /// </summary>
        public Uri ImageUri { get { return _ImageUri; } set { _ImageUri = value; _Image.Source = new BitmapImage(_ImageUri); } }

        private object _Reserved;
        /// <summary>
        /// Only stored and returned; the control never reads it, so callers can attach any object.
        /// </summary>
        public object Reserved { get { return _Reserved; } set { _Reserved = value; } }

        public double ImageWidth { get { return _Image.Width; } set { _Image.Width = value; } }

        public double ImageHeight { get { return _Image.Height; } set { _Image.Height = value; } }

        /// <summary>
        /// Background hides the inherited property and, like BGBorderBrush, sets the _BackGround
        /// border rather than the UserControl itself.
        /// </summary>
        public Brush Background { get { return _BackGround.Background; } set { _BackGround.Background = value; } }

        public Brush BGBorderBrush { get { return _BackGround.BorderBrush; } set { _BackGround.BorderBrush = value; } }

        public ImageWT()
        {
            InitializeComponent();

            _Image.MouseLeftButtonDown += new MouseButtonEventHandler(_Image_MouseLeftButtonDown);
            _Image.MouseLeftButtonUp += new MouseButtonEventHandler(_Image_MouseLeftButtonUp);
        }

        void _Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (MouseUp != null)
            {
                ImageWTEventArgs args = new ImageWTEventArgs();
                args.Text = this.Text;
                // sender is the _Image element, because only that element has these handlers
                // attached.
                args.Source = (sender as Image).Source;
                MouseUp(this, args);
            }
        }

        void _Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (MouseDown != null)
            {
                ImageWTEventArgs args = new ImageWTEventArgs();
                args.Text = this.Text;
                args.Source = (sender as Image).Source;
                MouseDown(this, args);
            }
        }
    }
}
