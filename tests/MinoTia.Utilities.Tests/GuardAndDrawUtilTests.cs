/*
 * Tests Guard's argument checks and its trace output, and DrawUtil's layering of one bitmap or
 * icon over another. Guard failures are expected as plain Exceptions that carry the given message,
 * or a fixed one for a bad type. Trace output is captured by a listener added to the process-wide
 * Trace.Listeners for the calls under test only. The assembly attribute runs tests one at a time,
 * so no other test's trace lands in the writer.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using Xunit;

// Trace listeners are shared by the whole process, so tests that read the trace run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MinoTia.Utilities.Tests
{
    public class GuardAndDrawUtilTests
    {
        [Fact]
        public void GuardRejectsEmptyValuesAndWrongTypesAndTracesExceptions()
        {
            Assert.Equal("no name", Assert.Throws<Exception>(() => Guard.IsNullOrEmpty("", "no name")).Message);
            Assert.Throws<Exception>(() => Guard.IsNullOrEmpty(null, "no name"));
            // Zero is not empty: only null and the empty string fail this check.
            Guard.IsNullOrEmpty(0, "no name");
            Assert.Equal("Bad type conversion", Assert.Throws<Exception>(() => Guard.IsNotType("text", typeof(int))).Message);
            // This passes because string implements IComparable, so the check accepts a type that
            // the value can be assigned to, not only its exact type.
            Guard.IsNotType("text", typeof(IComparable));

            var writer = new StringWriter();
            var listener = new TextWriterTraceListener(writer);
            Trace.Listeners.Add(listener);
            Guard.Write(new InvalidOperationException("first"));
            Guard.WriteLine(new InvalidOperationException("second"));
            Trace.Listeners.Remove(listener);
            // The first record ends without a line break and the second ends with one, so the two
            // run together on one line.
            Assert.Contains("Exception : [] firstException : [] second" + Environment.NewLine, writer.ToString());
        }

        [Fact]
        public void CombinedImageShowsTheBottomThroughTheTop()
        {
            // A new Bitmap starts fully transparent, so this top layer is clear except for one red
            // pixel at (3,3).
            var top = new Bitmap(16, 16);
            top.SetPixel(3, 3, Color.Red);
            var bottom = new Bitmap(16, 16);
            using (Graphics g = Graphics.FromImage(bottom))
            {
                g.Clear(Color.Blue);
            }

            Bitmap combined = DrawUtil.CombineBitmaps(top, bottom);
            // Where the top layer is opaque its pixel wins. At (8,8), where the top is
            // transparent, the blue bottom layer shows through.
            Assert.Equal(Color.Red.ToArgb(), combined.GetPixel(3, 3).ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), combined.GetPixel(8, 8).ToArgb());

            // Repeats the check through icons made from the bitmaps' handles, reading the result
            // back as a bitmap.
            Bitmap icon = DrawUtil.CombineIcons(Icon.FromHandle(top.GetHicon()), Icon.FromHandle(bottom.GetHicon())).ToBitmap();
            Assert.Equal(Color.Red.ToArgb(), icon.GetPixel(3, 3).ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), icon.GetPixel(8, 8).ToArgb());
        }
    }
}
