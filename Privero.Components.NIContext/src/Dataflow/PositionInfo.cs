/*
 * Holds one tracked point in projective and real-world coordinates, with a confidence value and an
 * out-of-camera flag; the shorter constructors chain into the full one.
 */
using OpenNI;

namespace Privero.Components.NIContext.Dataflow
{
    class PositionInfo
    {
        internal Point3D PositionProjective{ get;private set; }
        internal Point3D PositionRealWorld { get; private set; }
        internal float Confidence { get; set; }
        internal bool IsOutOfCamera { get; private set; }

        internal PositionInfo(Point3D positionPrjective, Point3D positionRealWorld, bool outOfCamera)
        {
            this.PositionProjective = positionPrjective;
            this.PositionRealWorld = positionRealWorld;
            // Confidence starts as the real-world depth, so a point at Z = 0 gets confidence 0.
            this.Confidence = PositionRealWorld.Z;
            IsOutOfCamera = outOfCamera;
        }

        internal PositionInfo(Point3D positionPrjective, Point3D positionRealWorld)
            : this(positionPrjective, positionRealWorld,false)
        {
        }

        /// <summary>
        /// The chained constructor first sets IsOutOfCamera to false, and this body then overrides
        /// it, giving a zero point with confidence 0 that counts as out of camera.
        /// </summary>
        internal PositionInfo()
            : this(new Point3D(0, 0, 0), new Point3D(0, 0, 0))
        {
            this.Confidence = 0;
            IsOutOfCamera = true;
        }
    }
}
