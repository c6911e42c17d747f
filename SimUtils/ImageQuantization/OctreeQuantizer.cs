/*
 * Reduces an image's colours by building an octree over its pixels. Each pixel descends one level
 * per bit of its red, green and blue values, and each leaf sums the colours that reach it.
 * Whenever there are more leaves than allowed, the deepest reducible node folds its children into
 * itself. The surviving leaves become the palette, and each pixel is written as the index of the
 * leaf it reaches. Tree state lives in fields reset by every Quantize call, so one instance must
 * not quantize two images at once.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace SimUtils.ImageQuantization
{
    /// <summary>
    /// Octree colour quantizer: reduces an image to at most maxColors palette colours (plus one
    /// transparent entry when maxColors is below 256) in an 8-bit indexed Bitmap.
    /// </summary>
    public class OctreeQuantizer
    {
        private class Node
        {
            public bool Leaf;
            public int Count, Index;
            /// <summary>
            /// Red, Green and Blue hold sums over Count pixels, averaged only when the palette is
            /// built.
            /// </summary>
            public long Red, Green, Blue;
            public Node[] Children = new Node[8];
            public Node NextReducible;
        }

        private readonly int _maxColors;
        private readonly int _maxColorBits;
        /// <summary>
        /// Holds, per level, a linked list through NextReducible of inner nodes that can still be
        /// folded; leaves at _maxColorBits are never in it.
        /// </summary>
        private Node[] _reducible;
        private int _leafCount;

        public OctreeQuantizer(int maxColors, int maxColorBits)
        {
            _maxColors = maxColors;
            _maxColorBits = maxColorBits;
        }

        public Bitmap Quantize(Image source)
        {
            int width = source.Width, height = source.Height;
            int[] pixels = new int[width * height];
            // Drawing onto a 32bpp ARGB copy gives every source format the same layout to read.
            using (Bitmap copy = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            {
                using (Graphics g = Graphics.FromImage(copy))
                {
                    g.DrawImage(source, 0, 0, width, height);
                }
                BitmapData data = copy.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                for (int y = 0; y < height; y++)
                {
                    // Copied per row because Stride can exceed width times four bytes; each int
                    // reads as 0xAARRGGBB.
                    Marshal.Copy(data.Scan0 + y * data.Stride, pixels, y * width, width);
                }
                copy.UnlockBits(data);
            }

            // Below 256 colours one palette slot is kept for transparency; at 256 there is no free
            // slot, so alpha is ignored and every pixel gets a colour.
            bool hasTransparent = _maxColors < 256;
            _reducible = new Node[_maxColorBits + 1];
            _leafCount = 0;
            Node root = NewNode(0);
            foreach (int argb in pixels)
            {
                if (hasTransparent && IsTransparent(argb)) continue;
                // Reducing after each pixel keeps the leaf count at or under _maxColors, so the
                // palette never needs more slots than that.
                Add(root, argb, 0);
                while (_leafCount > _maxColors) Reduce();
            }

            Bitmap result = new Bitmap(width, height, PixelFormat.Format8bppIndexed);
            ColorPalette palette = result.Palette;
            int paletteCount = 0;
            BuildPalette(root, palette, ref paletteCount);
            // The transparent entry takes the slot just after the last colour; with 3 colours it
            // is index 3.
            if (hasTransparent) palette.Entries[paletteCount] = Color.FromArgb(0, 0, 0, 0);
            result.Palette = palette;

            BitmapData target = result.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
            byte[] row = new byte[width];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int argb = pixels[y * width + x];
                    row[x] = (byte)(hasTransparent && IsTransparent(argb) ? paletteCount : Lookup(root, argb));
                }
                Marshal.Copy(row, 0, target.Scan0 + y * target.Stride, width);
            }
            result.UnlockBits(target);
            return result;
        }

        private static bool IsTransparent(int argb)
        {
            // Alpha below 128 counts as transparent: 0x7F is transparent, 0x80 is opaque.
            return ((argb >> 24) & 0xFF) < 128;
        }

        private static int ChildIndex(int argb, int level)
        {
            int shift = 7 - level;
            // Takes bit 7 minus level of red, green and blue as a 3-bit index; for red 255, green
            // 128 and blue 0 at level 0, the bits are 1, 1, 0, giving child 6.
            return (((argb >> (16 + shift)) & 1) << 2) | (((argb >> (8 + shift)) & 1) << 1) | ((argb >> shift) & 1);
        }

        private Node NewNode(int level)
        {
            // A node at depth _maxColorBits is a leaf from the start and counts toward _leafCount;
            // shallower nodes are pushed onto their level's reducible list.
            Node node = new Node { Leaf = level == _maxColorBits };
            if (node.Leaf)
            {
                _leafCount++;
            }
            else
            {
                node.NextReducible = _reducible[level];
                _reducible[level] = node;
            }
            return node;
        }

        private void Add(Node node, int argb, int level)
        {
            while (!node.Leaf)
            {
                int i = ChildIndex(argb, level);
                level++;
                // Missing children are created on the way down, so each new colour path can add
                // one leaf.
                node = node.Children[i] ?? (node.Children[i] = NewNode(level));
            }
            node.Count++;
            node.Red += (argb >> 16) & 0xFF;
            node.Green += (argb >> 8) & 0xFF;
            node.Blue += argb & 0xFF;
        }

        // Folds the children of the deepest reducible node into it.
        private void Reduce()
        {
            // Starts one level above the leaf depth because leaves are never reducible, then
            // climbs toward the root until a level has a node.
            int level = _maxColorBits - 1;
            while (level > 0 && _reducible[level] == null) level--;
            Node node = _reducible[level];
            // Pops the most recently created node at that level.
            _reducible[level] = node.NextReducible;
            int children = 0;
            for (int i = 0; i < 8; i++)
            {
                Node child = node.Children[i];
                if (child == null) continue;
                node.Red += child.Red;
                node.Green += child.Green;
                node.Blue += child.Blue;
                node.Count += child.Count;
                node.Children[i] = null;
                children++;
            }
            node.Leaf = true;
            // The children go and the node becomes one leaf, so folding 3 child leaves lowers
            // _leafCount by 2.
            _leafCount -= children - 1;
        }

        private static void BuildPalette(Node node, ColorPalette palette, ref int count)
        {
            if (node.Leaf)
            {
                // Skips leaves with no pixels; every other leaf gets the next index and the
                // integer average of its sums, e.g. sums 300, 60, 0 over 2 pixels give (150, 30,
                // 0).
                if (node.Count == 0) return;
                node.Index = count;
                palette.Entries[count++] = Color.FromArgb((int)(node.Red / node.Count), (int)(node.Green / node.Count), (int)(node.Blue / node.Count));
                return;
            }
            foreach (Node child in node.Children)
            {
                if (child != null) BuildPalette(child, palette, ref count);
            }
        }

        private static int Lookup(Node node, int argb)
        {
            for (int level = 0; !node.Leaf; level++)
            {
                // Follows the same child path as Add until it reaches a leaf, which exists for any
                // pixel added earlier, including folded nodes that became leaves.
                node = node.Children[ChildIndex(argb, level)];
            }
            return node.Index;
        }
    }
}
