/*
 * Position and size as four public doubles, each defaulting to zero.
 */
namespace WebNExTHMI.Hubs
{
    using Newtonsoft.Json;

    public class Rectangle
    {
        public double x;
        public double y;
        public double width;
        public double height;
    }
}
