/*
 * Declares the gantt's image set as an ImagesBase subclass that adds nothing beyond passing the
 * skin owner to the base.
 */
using DevExpress.Web;
using DevExpress.Web.Internal;
using DevExpress.Utils;
using DevExpress.Utils.Design;
using DevExpress.Utils.Extensions;

namespace DevExpress.Web.ASPxGantt {
    public class GanttImages : ImagesBase {
        public GanttImages(ISkinOwner owner) : base(owner) {
        }
    }
}
