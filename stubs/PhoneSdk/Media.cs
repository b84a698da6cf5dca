/*
 * Stand-in for Silverlight's System.Windows.Media, its Animation, Imaging and Shapes parts and the
 * phone's SaveJpeg. Nothing is drawn: a WriteableBitmap keeps the element it was made from, and
 * SaveJpeg writes a blank picture of the asked size (through SkiaSharp).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Markup;
using SkiaSharp;

namespace System.Windows.Markup
{
    /// <summary>Names the property that an element's markup children go to.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        /// <summary>"#AARRGGBB", or a known colour's name.</summary>
        public static Color Parse(string text)
        {
            if (text.StartsWith("#"))
            {
                string hex = text.Substring(1);
                if (hex.Length == 6)
                {
                    hex = "FF" + hex;
                }
                uint argb = uint.Parse(hex, NumberStyles.HexNumber);
                return FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
            }
            return (Color)typeof(Colors).GetProperty(text).GetValue(null, null);
        }

        public override string ToString()
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
        }
    }

    public static class Colors
    {
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
        public static Color Gray { get { return Color.FromArgb(255, 128, 128, 128); } }
        public static Color Orange { get { return Color.FromArgb(255, 255, 165, 0); } }
        public static Color Green { get { return Color.FromArgb(255, 0, 128, 0); } }
        public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
    }

    public abstract class Brush : DependencyObject
    {
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }

        public override string ToString()
        {
            return Color.ToString();
        }
    }

    public class FontFamily
    {
        public FontFamily(string familyName)
        {
            Source = familyName;
        }

        public string Source { get; private set; }
    }

    public struct Matrix
    {
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
    }

    public abstract class Transform : DependencyObject
    {
    }

    /// <summary>Only offsets are kept: the code moves elements, it never scales or turns them.</summary>
    public class MatrixTransform : Transform
    {
        public Matrix Matrix { get; set; }
    }

    public abstract class Projection : DependencyObject
    {
    }

    public class PlaneProjection : Projection
    {
        public double RotationX { get; set; }
        public double GlobalOffsetZ { get; set; }
    }

    public abstract class ImageSource : DependencyObject
    {
    }
}

namespace System.Windows.Media.Imaging
{
    public abstract class BitmapSource : ImageSource
    {
    }

    public class BitmapImage : BitmapSource
    {
        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource { get; set; }
    }

    public class WriteableBitmap : BitmapSource
    {
        /// <summary>Keeps the element: the host shows the bitmap as the element's texts.</summary>
        public WriteableBitmap(UIElement element, Transform transform)
        {
            // The transform argument is dropped and no pixels are made, whereas Silverlight
            // renders the element, with the transform applied, into the bitmap when it is
            // constructed.
            Element = element;
        }

        public UIElement Element { get; private set; }
    }

    public static class Extensions
    {
        /// <summary>Writes a blank JPEG picture of the asked size.</summary>
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            using (var picture = new SKBitmap(targetWidth, targetHeight))
            {
                // The bitmap's content and the orientation argument play no part here; the phone's
                // SaveJpeg encodes the bitmap's own pixels, scaled to the target width and height.
                picture.Erase(SKColors.Black);
                using (SKImage image = SKImage.FromBitmap(picture))
                using (SKData data = image.Encode(SKEncodedImageFormat.Jpeg, quality))
                {
                    data.SaveTo(targetStream);
                }
            }
        }
    }
}

namespace System.Windows.Media.Animation
{
    public enum EasingMode
    {
        EaseOut,
        EaseIn,
        EaseInOut
    }

    public interface IEasingFunction
    {
    }

    public class ExponentialEase : IEasingFunction
    {
        public EasingMode EasingMode { get; set; }
    }

    public struct Duration
    {
        public Duration(TimeSpan timeSpan)
            : this()
        {
            TimeSpan = timeSpan;
        }

        public TimeSpan TimeSpan { get; private set; }

        public static implicit operator Duration(TimeSpan timeSpan)
        {
            return new Duration(timeSpan);
        }
    }

    public abstract class Timeline : DependencyObject
    {
        public Duration Duration { get; set; }

        internal DependencyObject Target { get; set; }
        internal PropertyPath TargetProperty { get; set; }

        internal abstract void Finish();
    }

    public class DoubleAnimation : Timeline
    {
        public double? From { get; set; }
        public double? To { get; set; }
        public IEasingFunction EasingFunction { get; set; }

        internal override void Finish()
        {
            if (Target != null && TargetProperty != null && TargetProperty.Property != null && To.HasValue)
            {
                // This writes the property's local value, so a later SetValue by the app takes
                // effect; in Silverlight a finished animation keeps holding To over the local
                // value, so such a SetValue shows no change until the storyboard is stopped.
                Target.SetValue(TargetProperty.Property, To.Value);
            }
        }
    }

    /// <summary>Begin sets each animated property to its final value at once.</summary>
    public class Storyboard : Timeline
    {
        public Storyboard()
        {
            Children = new List<Timeline>();
        }

        public List<Timeline> Children { get; private set; }

        public static void SetTarget(Timeline timeline, DependencyObject target)
        {
            timeline.Target = target;
        }

        public static void SetTargetProperty(Timeline timeline, PropertyPath path)
        {
            timeline.TargetProperty = path;
        }

        public void Begin()
        {
            Finish();
        }

        internal override void Finish()
        {
            foreach (Timeline child in Children)
            {
                child.Finish();
            }
        }
    }
}

namespace System.Windows.Shapes
{
    using System.Windows.Media;

    public abstract class Shape : FrameworkElement
    {
        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; }
    }

    public class Line : Shape
    {
        public double X1 { get; set; }
        public double Y1 { get; set; }
        public double X2 { get; set; }
        public double Y2 { get; set; }
    }
}
