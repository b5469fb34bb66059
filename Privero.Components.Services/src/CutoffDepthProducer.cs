/*
 * Builds a colored view of tracked users from depth frames, a per-pixel users map and the current
 * session holder. Depth and users-map updates are passed to the base class's ReceiveAnyUpdate,
 * each tagged with its image type and timestamp. Session updates only set the active user label
 * that the pixel converters read later. ProcessAndUpdate walks the base class's resultPool, pairs
 * each key's depth image with its users map, builds three byte channels with per-pixel converters
 * and publishes the merged RGB bitmap through CutoffDepthUpdated. All three handlers and
 * ProcessAndUpdate lock on the instance, so the active user and the pool do not change while a
 * frame is being colored.
 */
using System;
using System.Linq;

using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;

using Privero.Components.Common;
using Privero.Components.Common.Dataflow;
using Privero.Components.Common.Detectors;
using Privero.Components.NIContext;
using Privero.Components.Services.Sessions;

namespace Privero.Components.Services
{
    public class CutoffDepthProducer : AbstractDetectorAndProducer
    {
        private UserSessionState userSessionState;
        /// <summary>
        /// Users-map label of the session holder, or 0 when there is none; label 0 is what the
        /// converters treat as background.
        /// </summary>
        private byte activeUser;

        /// <summary>
        /// Wires all three sources to this instance and sizes the output like the depth producer's
        /// frames; the remaining lines set the display defaults.
        /// </summary>
        public CutoffDepthProducer(DepthProducerNI dp, UsersDetectorNI ud, SingleUserSessionManager ssm){
            dp.DepthUpdated += this.OnDepthUpdated;
            ud.UsersUpdated += this.OnUsersUpdated;
            ssm.SessionUpdated += this.OnSessionUpdated;
            //
            this.OutputImageWidth = dp.Width;
            this.OutputImageHeight = dp.Height;
            this.IsDepthVisible = true;
            this.IsActiveUserOnly = false;
            this.ActiveUserColor = System.Drawing.Color.Red;
            this.InactiveUserColor = System.Drawing.Color.LightGray;
        }

        public int OutputImageWidth { get; set; }
        public int OutputImageHeight { get; set; }
        public bool IsDepthVisible { get; set; }
        public bool IsActiveUserOnly { get; set; }
        public System.Drawing.Color ActiveUserColor { get; set; }
        public System.Drawing.Color InactiveUserColor { get; set; }

        /// <summary>
        /// Raised once per pooled key by ProcessAndUpdate, with that key passed along and a null
        /// bitmap when an input is missing.
        /// </summary>
        public event EventHandler<BitmapDataFlowEventArg> CutoffDepthUpdated;

        // --- events handlers

        /// <summary>
        /// Handles all events from session manager.
        /// </summary>
        private void OnSessionUpdated(object sender, SingleUserSessionDataFlowEventArg e){
            lock (this)
            {
                // reset the active user
                this.activeUser = 0;
                // The holder is cleared before this check, so a null session result leaves no
                // stale holder, though userSessionState keeps its previous value.
                if (e.IsNullResult){ 
                    return; 
                }

                // get parameters
                this.userSessionState = e.SesstionState;
                this.activeUser = (byte)e.ActiveUser;
            }
        }

        /// <summary>
        /// Handles all events from users detector.
        /// </summary>
        private void OnUsersUpdated(object sender, UsersDataFlowEventArg e)
        {
            lock (this)
            {
                // Null results are still forwarded with the users-map type tag; CompareUsersMap
                // rejects null, so such a key ends in a null bitmap unless a real map arrives.
                if (e.IsNullResult)
                {
                    this.ReceiveAnyUpdate(null, typeof(Image<Gray, byte>), e.TimeStamp);
                }
                else
                {
                    this.ReceiveAnyUpdate(e.UsersMap, typeof(Image<Gray, byte>), e.TimeStamp);
                }
            }
        }

        /// <summary>
        /// Handles all events from depth producer.
        /// </summary>
        private void OnDepthUpdated(object sender, DepthDataFlowEventArg e){
            lock (this)
            {
                // Same pattern as the users map, tagged with the 16-bit depth image type so
                // CompareDepth can find it later.
                if (e.IsNullResult)
                {
                    this.ReceiveAnyUpdate(null, typeof(Image<Gray, ushort>), e.TimeStamp);
                }
                else
                {
                    this.ReceiveAnyUpdate(e.Depth, typeof(Image<Gray, ushort>), e.TimeStamp);
                }
            }
        }

        // --- private

        protected override void InitializeResultCollection(){
            // Declares the two input types each pooled result collects, matching the type tags
            // passed by the depth and users handlers.
            this.InitializeResultCollection(typeof(Image<Gray, ushort>), typeof(Image<Gray, byte>));
        }

        /// <summary>
        /// Combines each pooled depth frame and users map into one RGB bitmap: users tinted with
        /// ActiveUserColor (the session holder) or InactiveUserColor, shaded by depth when
        /// IsDepthVisible, only the session holder when IsActiveUserOnly; background black. A
        /// frame missing either input is published as a null bitmap.
        /// </summary>
        protected override void ProcessAndUpdate(){
            // Copied to a local before the null check so an unsubscribe between the check and the
            // calls cannot null it; with no subscribers nothing is processed.
            EventHandler<BitmapDataFlowEventArg> handler = CutoffDepthUpdated;
            if (handler == null){ return; }

            lock (this)
            {
                foreach (var result in this.resultPool)
                {
                    // Inputs are picked by exact runtime type, so a key needs one depth image and
                    // one users map to produce a bitmap.
                    var depth = result.Value.FirstOrDefault(CompareDepth) as Image<Gray, ushort>;
                    var usersMap = result.Value.FirstOrDefault(CompareUsersMap) as Image<Gray, byte>;
                    if (depth == null || usersMap == null)
                    {
                        handler(this, new BitmapDataFlowEventArg(null, result.Key));
                        continue;
                    }

                    if (this.IsActiveUserOnly){
                        // Passes the map as both arguments, keeping only pixels equal to the
                        // holder's label: with holder 2, labels 0, 1, 2 become 0, 0, 2. With no
                        // holder every pixel becomes 0 and the frame comes out black.
                        usersMap = usersMap.Convert<byte, byte>(usersMap, this.ConvertDepthAndUsersMapToChannel);
                    }

                    // With no session holder (label 0 is the background) every user gets the
                    // inactive tint.
                    bool noActiveUser = (this.activeUser == 0);
                    // This branch is needed because the non-InactiveOnly converters compare each
                    // label with activeUser: with activeUser 0, background pixels would match it
                    // and be painted in the active color.
                    Image<Gray, byte>[] channels;
                    if (this.IsDepthVisible)
                    {
                        // Each depth value becomes a brightness via Convert16bitTo8bitDepth, which
                        // is then used to shade the user tints per pixel.
                        var depth8 = depth.Convert<byte>(Convert16bitTo8bitDepth);
                        channels = noActiveUser
                            ? new[] { depth8.Convert<byte, byte>(usersMap, this.Color8BitDepthToRedChannelInactiveOnly), depth8.Convert<byte, byte>(usersMap, this.Color8BitDepthToGreenChannelInactiveOnly), depth8.Convert<byte, byte>(usersMap, this.Color8BitDepthToBlueChannelInactiveOnly) }
                            : new[] { depth8.Convert<byte, byte>(usersMap, this.Color8BitDepthAndUsersToRedChannel), depth8.Convert<byte, byte>(usersMap, this.Color8BitDepthAndUsersToGreenChannel), depth8.Convert<byte, byte>(usersMap, this.Color8BitDepthAndUsersToBlueChannel) };
                    }
                    else
                    {
                        channels = noActiveUser
                            ? new[] { usersMap.Convert<byte>(this.ColorUsersMapToRedChannelInactiveOnly), usersMap.Convert<byte>(this.ColorUsersMapToGreenChannelInactiveOnly), usersMap.Convert<byte>(this.ColorUsersMapToBlueChannelInactiveOnly) }
                            : new[] { usersMap.Convert<byte>(this.ColorUsersMapToRedChannel), usersMap.Convert<byte>(this.ColorUsersMapToGreenChannel), usersMap.Convert<byte>(this.ColorUsersMapToBlueChannel) };
                    }

                    // The Rgb image takes the channels in red, green, blue order;
                    // nearest-neighbour resizing keeps tint values unblended at user edges.
                    var output = new Image<Rgb, byte>(channels).Resize(this.OutputImageWidth, this.OutputImageHeight, INTER.CV_INTER_NN);
                    handler(this, new BitmapDataFlowEventArg(output.ToBitmap(), result.Key));
                }
            }
        }

        // comparators

        /// <summary>
        /// Compares each objects muzt be a image in grayscale.
        /// </summary>
        private static bool CompareUsersMap(object s){
            // Uses exact type equality, so a null entry or any other image type is not taken as a
            // users map.
            return (s != null && s.GetType().Equals(typeof(Image<Gray, byte>)));
        }

        /// <summary>
        /// Compares each objects muzt be a image in grayscale.
        /// </summary>
        private static bool CompareDepth(object d){
            // Exact type equality again: only a 16-bit grayscale image counts as depth.
            return (d != null && d.GetType().Equals(typeof(Image<Gray, ushort>)));
        }

        // converters

        /// <summary>
        /// Converts 16-bit depth channel to 8-bit depth channel.
        /// </summary>
        private static byte Convert16bitTo8bitDepth(ushort u){
            // Larger input values give smaller bytes: 1500 gives (4500 - 1500) / 15 = 200, 3000
            // gives 100 and 4500 gives 0.
            return (byte)((4500 - u) / 15
                );
        }

        /// <summary>
        /// Used on the users map alone to blank every label except the holder's; the kept pixel
        /// retains its label value.
        /// </summary>
        private byte ConvertDepthAndUsersMapToChannel(byte bd, byte bu){
            if (bu != this.activeUser){ return (byte)0; }
            return bd;
        }

        private byte ConvertDepthAndUsersMapToDepthFlag(byte bd, byte bu){
            if (bu != this.activeUser){ return (byte)0; }
            return 1;
        }

        private byte ConvertUsersMapToRedChannel(byte b){
            if (b != this.activeUser){
                return (b > 0) ? this.InactiveUserColor.R : (byte)0;
            }
            return this.ActiveUserColor.R;
        }

        private byte ConvertUserMapToGreenChannel(byte b){
            if (b != this.activeUser){
                return (b > 0) ? this.InactiveUserColor.G : (byte)0;
            }
            return this.ActiveUserColor.G;
        }

        private byte ConvertUserMapToBlueChannel(byte b){
            if (b != this.activeUser){
                return (b > 0) ? this.InactiveUserColor.B : (byte)0;
            }
            return this.ActiveUserColor.B;
        }

        private byte ConvertUserMapToRedChannelInactiveOnly(byte b){
            return (b > 0) ? this.InactiveUserColor.R : (byte)0;
        }

        private byte ConvertUserMapToGreenChannelInactiveOnly(byte b){
            return (b > 0) ? this.InactiveUserColor.G : (byte)0;
        }

        private byte ConvertUserMapToBlueChannelInactiveOnly(byte b){
            return (b > 0) ? this.InactiveUserColor.B : (byte)0;
        }

        private static byte Convert16BitDepthAndUserMapToColor(ushort u){
            return (byte)((4500 - u) / 15
                );
        }

        /// <summary>
        /// Holder pixels get ActiveUserColor, other non-zero labels InactiveUserColor and label 0
        /// black; green and blue follow the same rule.
        /// </summary>
        private byte ColorUsersMapToRedChannel(byte b){
            if (b != this.activeUser){
                return (b > 0) ? this.InactiveUserColor.R : (byte)0;
            }
            return this.ActiveUserColor.R;
        }

        private byte ColorUsersMapToGreenChannel(byte b){
            if (b != this.activeUser){
                return (b > 0) ? this.InactiveUserColor.G : (byte)0;
            }
            return this.ActiveUserColor.G;
        }

        private byte ColorUsersMapToBlueChannel(byte b){
            if (b != this.activeUser){
                return (b > 0) ? this.InactiveUserColor.B : (byte)0;
            }
            return this.ActiveUserColor.B;
        }

        /// <summary>
        /// Ignores activeUser, so every non-zero label is tinted inactive and background stays
        /// black; used when there is no holder.
        /// </summary>
        private byte ColorUsersMapToRedChannelInactiveOnly(byte b){
            return (b > 0) ? this.InactiveUserColor.R : (byte)0;
        }

        private byte ColorUsersMapToGreenChannelInactiveOnly(byte b){
            return (b > 0) ? this.InactiveUserColor.G : (byte)0;
        }

        private byte ColorUsersMapToBlueChannelInactiveOnly(byte b){
            return (b > 0) ? this.InactiveUserColor.B : (byte)0;
        }

        /// <summary>
        /// Scales the brightness by the color component over 255. With brightness 200 and the
        /// default red ActiveUserColor, red gives 200 and green and blue give 0; a LightGray
        /// non-holder gets red (211 / 255) * 200, truncated to 165.
        /// </summary>
        private byte Color8BitDepthAndUsersToRedChannel(byte bd, byte bu){
            if (bu != this.activeUser){
                if (bu > 0){
                    double colorInR = (((double) this.InactiveUserColor.R) / 255);
                    return (byte)(colorInR * bd);
                }
                else{
                    return (byte)0;
                }
            }

            double colorR = (((double) this.ActiveUserColor.R) / 255);
            return (byte)(colorR * bd);
        }

        private byte Color8BitDepthAndUsersToGreenChannel(byte bd, byte bu){
            if (bu != activeUser){
                if (bu > 0){
                    double colorInG = (((double) this.InactiveUserColor.G) / 255);
                    return (byte)(colorInG * bd);
                }
                else{
                    return (byte)0;
                }
            }

            double colorG = (((double) this.ActiveUserColor.G) / 255);
            return (byte)(colorG * bd);
        }

        private byte Color8BitDepthAndUsersToBlueChannel(byte bd, byte bu){
            if (bu != this.activeUser){
                if (bu > 0){
                    double colorInB = (((double) this.InactiveUserColor.B) / 255);
                    return (byte)(colorInB * bd);
                }
                else{
                    return (byte)0;
                }
            }

            double colorB = (((double) this.ActiveUserColor.B) / 255);
            return (byte)(colorB * bd);
        }

        /// <summary>
        /// For a byte, bu &lt;= 0 only holds at 0, so background stays black and every labelled
        /// pixel is shaded with the inactive tint whatever the holder.
        /// </summary>
        private byte Color8BitDepthToRedChannelInactiveOnly(byte bd, byte bu){
            if (bu <= 0){
                return (byte)0;
            }
            double colorInR = (((double) this.InactiveUserColor.R) / 255);          
            return (byte)(colorInR * bd);
        }

        private byte Color8BitDepthToGreenChannelInactiveOnly(byte bd, byte bu){
            if (bu <= 0){
                return (byte)0;
            }
            double colorInG = (((double) this.InactiveUserColor.G) / 255);
            return (byte)(colorInG * bd);
        }

        private byte Color8BitDepthToBlueChannelInactiveOnly(byte bd, byte bu){
            if (bu <= 0){
                return (byte)0;
            }
            double colorInB = (((double) this.InactiveUserColor.B) / 255);
            return (byte)(colorInB * bd);
        }
    }
}
