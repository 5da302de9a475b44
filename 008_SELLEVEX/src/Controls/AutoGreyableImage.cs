/*
 * Greys out an image while it is disabled and swaps its tooltip between two texts. The static
 * constructor attaches a change callback to IsEnabled. OnInitialized sets the first tooltip. After
 * that, the callback either replaces Source with a greyscale copy or restores the colour image.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace SELLEVEX.Controls
{
    public sealed class AutoGreyableImage : Image
    {
        public static readonly DependencyProperty OnTitleProperty = DependencyProperty.Register("OnTitle", typeof(string), typeof(AutoGreyableImage));
        public static readonly DependencyProperty OffTitleProperty = DependencyProperty.Register("OffTitle", typeof(string), typeof(AutoGreyableImage));

        static AutoGreyableImage()
        {
            // The default of true matches the usual IsEnabled default. The callback runs only when
            // the effective value changes, so the starting tooltip is set in OnInitialized.
            IsEnabledProperty.OverrideMetadata(typeof(AutoGreyableImage), new FrameworkPropertyMetadata(true, OnAutoGreyScaleImageIsEnabledPropertyChanged));
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Without this, a disabled element shows no tooltip at all, and OffTitle would never
            // be seen.
            SetValue(ToolTipService.ShowOnDisabledProperty, true);
            ToolTip = IsEnabled ? OnTitle : OffTitle;
        }

        public string OnTitle
        {
            get { return (string)GetValue(OnTitleProperty); }
            set { SetValue(OnTitleProperty, value); }
        }

        public string OffTitle
        {
            get { return (string)GetValue(OffTitleProperty); }
            set { SetValue(OffTitleProperty, value); }
        }

        private static void OnAutoGreyScaleImageIsEnabledPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            // With no Source nothing changes here, not even the tooltip.
            if (source is AutoGreyableImage image && image.Source != null)
            {
                if (!Convert.ToBoolean(args.NewValue))
                {
                    image.ToolTip = image.OffTitle;
                    // Reloads the colour bitmap from the string form of Source, read as a URI.
                    var bitmapImage = new BitmapImage(new Uri(image.Source.ToString()));
                    image.Source = new FormatConvertedBitmap(bitmapImage, System.Windows.Media.PixelFormats.Gray32Float, null, 0);
                    // Gray32Float has no alpha channel, so using the colour bitmap as the opacity
                    // mask keeps transparent pixels transparent.
                    image.OpacityMask = new ImageBrush(bitmapImage);
                }
                else
                {
                    image.ToolTip = image.OnTitle;
                    // Only a greyscale copy made above is unwrapped back to the bitmap it was
                    // converted from.
                    if (image.Source is FormatConvertedBitmap convertedBitmap)
                    {
                        image.Source = convertedBitmap.Source;
                    }
                    image.OpacityMask = null;
                }
            }
        }
    }
}
