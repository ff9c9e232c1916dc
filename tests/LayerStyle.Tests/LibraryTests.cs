/*
 * Calls the effect routines directly, without the dialog. Library reaches the import declarations
 * on FrmLayerStyle by reflection, pins each byte array for the length of one call, and frees the
 * pins afterwards. Effect extracts the alpha plane first, then passes a copy of the pixels as both
 * source and destination. The tests check the shapes of the contour tables, how alpha extraction
 * walks rows across a stride, and that bad input is refused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using LayerStyle;
using Xunit;

/// <summary>Calls the effects library through FrmLayerStyle's own imports; byte arrays go in as pinned pointers, null as a null pointer.</summary>
static class Library
{
    public static int Call(string name, params object[] args)
    {
        var method = typeof(FrmLayerStyle).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static);
        var pins = new List<GCHandle>();
        try
        {
            var values = args.Select(a =>
            {
                // null becomes IntPtr.Zero, so a routine can be tested with a null pointer.
                if (a == null) return IntPtr.Zero;
                if (!(a is byte[] bytes)) return a;
                // Pinned so the garbage collector cannot move the array while native code holds
                // its address.
                var pin = GCHandle.Alloc(bytes, GCHandleType.Pinned);
                pins.Add(pin);
                return pin.AddrOfPinnedObject();
            }).ToArray();
            // A routine that does not return an int yields 0.
            return method.Invoke(null, values) is int result ? result : 0;
        }
        finally { pins.ForEach(p => p.Free()); }
    }

    /// <summary>Runs an effect in place on BGRA pixels whose own alpha is the layer, as UpdateImage does.</summary>
    public static byte[] Effect(string name, byte[] pixels, int width, params object[] args)
    {
        // Height follows from the byte count at 4 bytes a pixel: 11 x 1 grey pixels give 44 / 4 /
        // 11 = 1.
        int height = pixels.Length / 4 / width;
        var alpha = new byte[width * height];
        // Working on a copy leaves the caller's pixels, the alpha source, unchanged.
        var result = (byte[])pixels.Clone();
        Call("IM_GetAlphaChannel", pixels, alpha, width, height, width * 4);
        // The shared arguments come first, then the routine's own settings; 0 is expected as
        // success.
        Assert.Equal(0, Call(name, new object[] { result, result, alpha, width, height, width * 4 }.Concat(args).ToArray()));
        return result;
    }

    /// <summary>An opaque grey layer filling width x height.</summary>
    public static byte[] Opaque(int width, int height) =>
        Enumerable.Repeat(new byte[] { 128, 128, 128, 255 }, width * height).SelectMany(p => p).ToArray();

    /// <summary>The red channel of each pixel.</summary>
    public static int[] Red(byte[] pixels) => Enumerable.Range(0, pixels.Length / 4).Select(i => (int)pixels[i * 4 + 2]).ToArray();

    public static byte[] Curve(int contour)
    {
        var table = new byte[256];
        // Each contour index fills a 256-entry table mapping input level to output level.
        Assert.Equal(0, Call("IM_GetCurveTable", contour, table));
        return table;
    }
}

public class LibraryTests
{
    [Fact]
    public void Contours_FollowTheirShapes()
    {
        var linear = Library.Curve(0);
        // Contour 0 is the identity: entry i is i.
        Assert.Equal(Enumerable.Range(0, 256).Select(i => (byte)i), linear);

        var cone = Library.Curve(1);
        Assert.Equal(0, cone[0]);
        Assert.Equal(0, cone[255]);
        Assert.True(cone[127] >= 254 && cone[128] >= 254);
        // Contour 2 is contour 1 turned upside down, entry by entry.
        Assert.Equal(cone.Select(v => (byte)(255 - v)), Library.Curve(2));

        var deep = Library.Curve(3);
        var shallow = Library.Curve(4);
        // Between 32 and 223 both curves sag below the diagonal, contour 3 deeper than 4.
        for (int i = 32; i < 224; i++) Assert.True(deep[i] < shallow[i] && shallow[i] < i, $"cove at {i}");

        var gaussian = Library.Curve(5);
        Assert.True(gaussian[64] < 64 && gaussian[191] > 191 && gaussian[0] == 0 && gaussian[255] == 255);

        var halfRound = Library.Curve(6);
        for (int i = 16; i < 240; i++) Assert.True(halfRound[i] > i, $"half round at {i}");

        var ring = Library.Curve(7);
        Assert.True(ring[0] == 0 && ring[255] == 0 && ring[127] >= 254);
        // The first half equals the table read backwards, so ring[i] equals ring[255 - i].
        Assert.Equal(ring.Take(128), ring.Reverse().Take(128));
    }

    [Fact]
    public void AlphaChannel_IsCopiedRowByRowAcrossTheStride()
    {
        // 2 x 2 pixels, rows 12 bytes apart.
        var src = new byte[] { 1, 2, 3, 40, 5, 6, 7, 80, 9, 9, 9, 9, 1, 2, 3, 120, 5, 6, 7, 160, 9, 9, 9, 9 };
        var plane = new byte[4];
        Assert.Equal(0, Library.Call("IM_GetAlphaChannel", src, plane, 2, 2, 12));
        // Alpha is byte 3 of each pixel; the 9, 9, 9, 9 closing each 12-byte row are padding and
        // never reach the plane.
        Assert.Equal(new byte[] { 40, 80, 120, 160 }, plane);
    }

    [Fact]
    public void NullPointersAndEmptySizes_AreRefusedWithoutWriting()
    {
        // Filled with 7s so any write by a refused call would show.
        var plane = new byte[] { 7, 7, 7, 7 };
        // A negative return marks refusal, for a null source and for zero width alike.
        Assert.True(Library.Call("IM_GetAlphaChannel", null, plane, 2, 2, 8) < 0);
        Assert.True(Library.Call("IM_GetAlphaChannel", new byte[16], plane, 0, 2, 8) < 0);
        Assert.Equal(new byte[] { 7, 7, 7, 7 }, plane);
    }
}
