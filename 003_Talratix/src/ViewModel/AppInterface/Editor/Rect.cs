/*
 * Rectangle whose X and Y position is fixed at construction, while its width and height can be
 * changed afterwards.
 */
namespace Talratix.ViewModel.AppInterface.Editor
{
    internal class Rect
    {
        public double X { get; }    
        public double Y { get; }    
        public double Height { get; set; }    
        public double Width { get; set; }
        public Rect(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            this.Width = width;
            this.Height = height;
        }
    }
}
