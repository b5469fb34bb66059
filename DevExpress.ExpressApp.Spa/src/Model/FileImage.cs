/*
 * Image variant that only changes its client type to "xaf-fileImage".
 */
namespace DevExpress.ExpressApp.Spa.Model {
    public class FileImage : Image {
        public FileImage() {
            Type = "xaf-fileImage";
        }
    }
}
