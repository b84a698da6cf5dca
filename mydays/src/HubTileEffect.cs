/*
 * Adds a press effect to hub tiles through three attached properties set on a containing element.
 * Turning IsTiltEnabled on hooks that element's left-button down and up events. A press finds the
 * enclosing HubTile, gives it a PlaneProjection scaled from the container's strengths and records
 * it in one static field. Button up, or turning the property off, clears that projection.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Phone.Controls;

namespace mydays
{
    /// <summary>
    /// Attached to a panel of hub tiles: while IsTiltEnabled is on, a tile pressed inside the panel
    /// tilts back by TiltStrength and sinks by PressStrength until it is released. With tilt off a
    /// press does nothing.
    /// </summary>
    public static class HubTileEffect
    {
        /// <summary>The tilt, in degrees, at a strength of 1.</summary>
        private const double MaxTiltAngle = 90;

        /// <summary>How far the tile sinks at a strength of 1.</summary>
        private const double MaxPressDepth = 100;

        /// <summary>
        /// Defaults to false, so no handlers are attached until it is set to true. The change
        /// callback adds or removes them.
        /// </summary>
        public static readonly DependencyProperty IsTiltEnabledProperty = DependencyProperty.RegisterAttached("IsTiltEnabled", typeof(bool), typeof(HubTileEffect), new PropertyMetadata(false, OnIsTiltEnabledChanged));
        /// <summary>
        /// Both strengths are read from the container when a tile is pressed, not from the tile.
        /// With their default of 0, the projection has no rotation and no offset.
        /// </summary>
        public static readonly DependencyProperty TiltStrengthProperty = DependencyProperty.RegisterAttached("TiltStrength", typeof(double), typeof(HubTileEffect), new PropertyMetadata(0.0));
        public static readonly DependencyProperty PressStrengthProperty = DependencyProperty.RegisterAttached("PressStrength", typeof(double), typeof(HubTileEffect), new PropertyMetadata(0.0));

        /// <summary>
        /// Shared by every container, so a press in one container releases a tile still held in
        /// another.
        /// </summary>
        private static HubTile pressedTile;

        public static void SetIsTiltEnabled(DependencyObject element, bool value)
        {
            element.SetValue(IsTiltEnabledProperty, value);
        }

        public static bool GetIsTiltEnabled(DependencyObject element)
        {
            return (bool)element.GetValue(IsTiltEnabledProperty);
        }

        public static void SetTiltStrength(DependencyObject element, double value)
        {
            element.SetValue(TiltStrengthProperty, value);
        }

        public static double GetTiltStrength(DependencyObject element)
        {
            return (double)element.GetValue(TiltStrengthProperty);
        }

        public static void SetPressStrength(DependencyObject element, double value)
        {
            element.SetValue(PressStrengthProperty, value);
        }

        public static double GetPressStrength(DependencyObject element)
        {
            return (double)element.GetValue(PressStrengthProperty);
        }

        private static void OnIsTiltEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = d as UIElement;
            if ((bool)e.NewValue)
            {
                element.MouseLeftButtonDown += Element_MouseLeftButtonDown;
                element.MouseLeftButtonUp += Element_MouseLeftButtonUp;
            }
            else
            {
                element.MouseLeftButtonDown -= Element_MouseLeftButtonDown;
                element.MouseLeftButtonUp -= Element_MouseLeftButtonUp;
                // Clears any held tile, so it is not left projected once the up handler is gone.
                ReleaseTile();
            }
        }

        private static void Element_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The pressed tile is the one that holds the element the finger went down on.
            DependencyObject source = e.OriginalSource as DependencyObject;
            // Climbs logical parents from the touched element and stops at the container. A press
            // outside any tile ends on the container, which is not a HubTile, so the method
            // returns below.
            while (source != null && source != sender && !(source is HubTile))
            {
                source = (source as FrameworkElement).Parent;
            }
            HubTile tile = source as HubTile;
            if (tile == null)
            {
                return;
            }
            // Releases the previously held tile first, so only the newest press keeps a
            // projection.
            ReleaseTile();
            pressedTile = tile;
            // Example: TiltStrength 0.1 and PressStrength 0.5 give RotationX 9 degrees and
            // GlobalOffsetZ -50.
            tile.Projection = new PlaneProjection
            {
                RotationX = GetTiltStrength((DependencyObject)sender) * MaxTiltAngle,
                GlobalOffsetZ = -GetPressStrength((DependencyObject)sender) * MaxPressDepth
            };
        }

        private static void Element_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ReleaseTile();
        }

        private static void ReleaseTile()
        {
            if (pressedTile != null)
            {
                // Setting Projection to null removes any projection on the tile, not only the one
                // set here.
                pressedTile.Projection = null;
                pressedTile = null;
            }
        }
    }
}
