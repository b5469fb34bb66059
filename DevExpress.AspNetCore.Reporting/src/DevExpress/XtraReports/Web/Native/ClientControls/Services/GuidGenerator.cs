/*
 * Implements IGuidGenerator by handing every CreateNew call to
 * CryptographicRandomGuid.GenerateNew.
 */
using System;
using DevExpress.Web.Internal;

namespace DevExpress.XtraReports.Web.Native.ClientControls.Services {
    public class GuidGenerator : IGuidGenerator {
        public Guid CreateNew() {
            return CryptographicRandomGuid.GenerateNew();
        }
    }
}
