/*
 * Builds one bitmap of a MapView with its view overlays drawn on top. GetMapImage exports the
 * map's own rendering and, when overlays exist, asks GetMapOverlays for an image of each overlay
 * plus the map location of its top-left corner. It then converts that location back to screen
 * pixels and stacks the map and overlay images on a Canvas rendered at 96 DPI. GetMapOverlays
 * briefly strips each live element's render transform while capturing it, then restores it.
 * Overlays that are not FrameworkElements or have zero width or height are left out.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Diagnostics;
using Esri.ArcGISRuntime.UI;
using Esri.ArcGISRuntime.UI.Controls;
using Esri.ArcGISRuntime.Geometry;

namespace NavAddin
{
    public static class MapExportHelper
    {
        /// <summary>
        /// The composite uses the view's ActualWidth and ActualHeight, truncated to whole pixels
        /// for the bitmap.
        /// </summary>
        public static async Task<ImageSource> GetMapImage(MapView mv)
        {
            // Dependending on the map view size, this can lead to huge bitmap memory allocation.
            RuntimeImage ri = await mv.ExportImageAsync();
            ImageSource src = await ri.ToImageSourceAsync();

            // With no overlays the exported map image is already the whole picture, so the canvas
            // step is skipped.
            if (mv.Overlays.Items.Count == 0)
                return src;

            // Extract size
            double dWidth = mv.ActualWidth;
            double dHeight = mv.ActualHeight;
            Rect rMap = new Rect(0, 0, dWidth, dHeight);
            Size szMap = new Size(dWidth, dHeight);

            // Add maps and overlays to a canvas
            Canvas c = new Canvas();
            Image imgMap = new Image()
            {
                Height = dHeight,
                Width = dWidth,
                Source = src
            };
            // The Image and Canvas sit outside any visual tree, so they have no layout until
            // Measure and Arrange run; without layout nothing would be drawn into the bitmap.
            imgMap.Measure(szMap);
            imgMap.Arrange(rMap);
            imgMap.UpdateLayout();
            Canvas.SetTop(imgMap, 0);
            Canvas.SetLeft(imgMap, 0);
            c.Children.Add(imgMap);

            // Add Overlays to the thing
            List<MapOverlayExport> Overlays = GetMapOverlays(mv);
            foreach (var overlay in Overlays)
            {
                Image img = overlay.OverlayImage;
                MapPoint ptMap = overlay.TopLeft;
                // The top-left corner is kept as a map point, so both conversions depend on the
                // view keeping the same extent between the two calls.
                Point ptScreen = mv.LocationToScreen(ptMap);

                Canvas.SetTop(img, ptScreen.Y);
                Canvas.SetLeft(img, ptScreen.X);
                c.Children.Add(img);
                img.UpdateLayout();
            }

            // Resize and render canvas
            c.Measure(szMap);
            c.Arrange(rMap);
            c.UpdateLayout();
            // At 96 DPI one layout unit is one pixel, so for example an 800.6 by 600 view gives an
            // 800 by 600 bitmap.
            RenderTargetBitmap rtBitmap = new RenderTargetBitmap((int)dWidth, (int)dHeight, 96, 96, PixelFormats.Pbgra32);
            rtBitmap.Render(c);
            return rtBitmap;
        }

        public static List<MapOverlayExport> GetMapOverlays(MapView mv)
        {
            List<MapOverlayExport> Overlays = new List<MapOverlayExport>();
            foreach (var item in mv.Overlays.Items)
            {
                FrameworkElement element = item as FrameworkElement;

                // Only FrameworkElements are supported
                if (element == null)
                {
                    Debug.Print("MapExportHelper: Non-FrameworkElement encountered.");
                    continue;
                }

                // Extract size
                double dWidth = element.ActualWidth;
                double dHeight = element.ActualHeight;

                // Skip elements without meaningful size
                if (dHeight == 0 || dWidth == 0)
                {
                    Debug.Print("MapExportHelper: Unsupported FrameworkElement encountered.");
                    continue;
                }

                // Extract and remove transform for image rendering
                Transform tfOld = element.RenderTransform;
                Point tfOrigin = element.RenderTransformOrigin;
                element.RenderTransform = null;
                element.RenderTransformOrigin = new Point(0, 0);
                element.Measure(new Size(dWidth, dHeight));
                element.Arrange(new Rect(0, 0, dWidth, dHeight));
                element.UpdateLayout();

                // Check for an image
                ImageSource src = null;
                // Image overlays reuse their Source instead of being rendered again.
                Image image = element as Image;
                if (image != null)
                    src = image.Source;
                else
                {
                    // Render visual if no image source is available
                    RenderTargetBitmap rtBitmap = new RenderTargetBitmap((int)dWidth, (int)dHeight, 96, 96, PixelFormats.Pbgra32);
                    rtBitmap.Render(element);
                    src = rtBitmap;
                }

                // Restore original transform
                Image img = new Image()
                {
                    Height = dHeight,
                    Width = dWidth,
                    Source = src,
                    HorizontalAlignment = element.HorizontalAlignment,
                    VerticalAlignment = element.VerticalAlignment,
                    RenderTransform = tfOld,
                    RenderTransformOrigin = tfOrigin
                };
                // The live element gets its transform back so the on-screen overlay ends up as it
                // was.
                element.RenderTransform = tfOld;
                element.RenderTransformOrigin = tfOrigin;

                // Extract anchor coordinates in Map and Screen coordinates
                MapPoint anchor = GeoView.GetViewOverlayAnchor(element);
                Point location = mv.LocationToScreen(anchor);

                // Compute vertical offset
                double top = 0;
                double left = 0;
                switch (element.VerticalAlignment)
                {
                    case VerticalAlignment.Stretch:
                    case VerticalAlignment.Center:
                        top = -dHeight / 2;
                        break;
                    case VerticalAlignment.Top:
                        top = -dHeight;
                        break;
                }

                // Compute horizontal offset.
                switch (element.HorizontalAlignment)
                {
                    case HorizontalAlignment.Stretch:
                    case HorizontalAlignment.Center:
                        left = -dWidth / 2;
                        break;
                    case HorizontalAlignment.Left:
                        left = -dWidth;
                        break;
                }

                // Convert top left screen anchor to map coordinates
                Point ptScreenTopLeft = new Point(location.X + left, location.Y + top);
                // Storing the corner as a map point lets GetMapImage place the copy through
                // LocationToScreen.
                MapPoint ptMapTopLeft = mv.ScreenToLocation(ptScreenTopLeft);
                Overlays.Add(new MapOverlayExport()
                {
                    OverlayImage = img,
                    Anchor = anchor,
                    TopLeft = ptMapTopLeft
                });
            }
            return Overlays;
        }
    }
}
