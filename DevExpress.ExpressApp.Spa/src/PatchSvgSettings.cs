/*
 * Holds a main color string and an integer image size.
 */
namespace DevExpress.ExpressApp.Spa {
    public class PatchSvgSettings {
        public string MainColor { get; set; }
        public int ImageSize { get; set; }
    }
}
