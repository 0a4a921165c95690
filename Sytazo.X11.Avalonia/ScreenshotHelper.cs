/*
 * Captures screen 0 of the X display as an Avalonia bitmap: XGetImage reads the root window,
 * 32-bit LSBFirst pixels are copied raw into a Bgra8888 WriteableBitmap, and nested finally blocks
 * free the image, then the display.
 */
using System;
using Avalonia;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using System.Runtime.CompilerServices;
using Sytazo.X11;

namespace Sytazo.X11.Avalonia;

public static class ScreenshotHelper
{
    public static unsafe WriteableBitmap GetScreenShot()
    {
        var display = X11.XOpenDisplay(null);
        try
        {
            var rootWindow = X11.XRootWindow(display, 0);
            var width = X11.XDisplayWidth(display, 0);
            var height = X11.XDisplayHeight(display, 0);
            var image = X11.XGetImage(display, rootWindow, 0, 0, (uint)width, (uint)height, Constants.AllPlanes, (int)ImageFormat.ZPixmap);
            try
            {
                // Byte order 0 is LSBFirst, so each 32-bit pixel lies in memory as B, G, R, A,
                // matching Bgra8888; other layouts throw.
                if (image.Value.bits_per_pixel != 32 || image.Value.byte_order != 0)
                {
                    throw new NotSupportedException();
                }

                var bitmap = new WriteableBitmap(
                    new PixelSize(width, height),
                    new Vector(96, 96),
                    PixelFormats.Bgra8888);
                using (var framebuffer = bitmap.Lock())
                {
                    // One block copy of RowBytes × Height bytes, for example 7680 × 1080 at 1920
                    // pixels wide, so it relies on both buffers using the same row stride.
                    Unsafe.CopyBlock((void*)framebuffer.Address, (void*)image.Value.data, (uint)(framebuffer.RowBytes * framebuffer.Size.Height));
                }

                return bitmap;
            }
            finally
            {
                // Runs on the throw path too, so the image is freed before the display closes.
                X11.XDestroyImage(image);
            }
        }
        finally
        {
            X11.XCloseDisplay(display);
        }
    }
}
