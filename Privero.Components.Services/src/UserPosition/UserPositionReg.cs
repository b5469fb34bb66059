using System;
using System.Drawing;
using System.Collections.Generic;
using Privero.Components.Common;
using Privero.Components.NIContext;
using Privero.Components.Common.Dataflow;
using Emgu.CV;
using Emgu.CV.Structure;
using Emgu.CV.CvEnum;

namespace Privero.Components.Services.UserPosition
{
	/// <summary>
	/// Maps each tracked user to a floor zone on a top-down grid whose cells are 10 units wide,
	/// built either from point polygons or from a colour image.
	/// </summary>
	public class UserPositionReg
	{

		#region "Variables"
		
        /// <summary>
        /// Default position map for all areas that aren't user personalized
        /// </summary>
		private Image<Gray,Byte> mapStatus0 = null;

        /// <summary>
        /// Table of maps indexed by ID whose each element reftrences a specific map built by 
        /// the value of the ID to include all parameter(x,z) for size of 10% based on maximum depth
        /// In each, the map denotes state 1 for the specific ID areas, otherwise it'd assume
        /// the value in mapStatus0 
        /// Range:
        ///     X-axis: -225 to 225
        ///     Z-axis: Based on XML "Length" divide by 10
        /// </summary>
		private Dictionary<int, Image<Gray,Byte>> maps;
		
        /// <summary>
        /// User Map ID with ID. Ex: user 0 has map id 3 from ZADuo; User 1 has map id 5 from ZBUser;...
        /// </summary>
        private Dictionary<int, int> userMap;

        /// <summary>
        /// Color B,G,R saved in DWORD
        /// </summary>
        private Dictionary<int, int> idColorMap;

        /// <summary>
        /// Half the width of the given area or default
        /// </summary>
        private readonly int MapHalfWidth;

        /// <summary>
        /// Length of the given area or default
        /// </summary>
        private readonly int MapHeight;

        /// <summary>
        /// Bitmap presenting the zone map
        /// </summary>
        private Image<Rgb, Byte> zoneBitmap = null;

        /// <summary>
        /// Tolerance to be used when boosting the users zone
        /// </summary>
        private int _tolerance = 0;
        /// <summary>
        /// Mutator for Tolerance
        /// </summary>
	    public int Tolerance
	    {
		    // Returns the dilation amount in pixels that GenerateMaps applies to each zone map.
		    get 
		    { 
			    return _tolerance;
		    }
		    // Setting this rebuilds every per-zone map, so it costs a full histogram and one
		    // dilation per zone.
		    set
		    { 
			    _tolerance = value;

                // This is performed in order to reloaded the maps with
                // the new value of Tolerance
                lock (this) GenerateMaps();
		    }
	    }

        public int TimeOut { get; set; }

		#endregion


		#region "User methods"

        /// <summary>
        /// Retrieve the color a zone is displayed with
        /// </summary>
        /// <param name="zoneId">The id of the zone</param>
        /// <returns>Color or 0 if the id is unknown</returns>
        public int GetColor(int zoneId)
        {
            // Zero is also returned for every zone when the map came from polygons, because
            // idColorMap is only filled from an image.
            if (idColorMap == null || !idColorMap.ContainsKey(zoneId)) return 0;

            return idColorMap[zoneId];
        }

        #endregion
		
		#region "Constructors"

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sd">SkeletonDetectorNI from where skeletons are read</param>
        public UserPositionReg(SkeletonDetectorNI sd)
        {

            // Create the table of users that relate user to the map where user is relied
            // The user relationship is (Key, Element): (userId, mapId)
            userMap = new Dictionary<int, int>();


            
            ZoneDefinitionReader reader = new ZoneDefinitionReader();
            MapHalfWidth = reader.Width / 2;
            MapHeight = reader.Length;
            _tolerance = reader.Tolerance;

            // In case the zone boxing is defined with an image
            if (reader.File.Length > 0)
            {
                // Nearest-neighbour resizing keeps each pixel an exact zone colour, so no blended
                // colours appear that would later count as extra zones.
                zoneBitmap = new Image<Rgb, Byte>(reader.File).Resize(reader.Width, reader.Length, INTER.CV_INTER_NN);

                GenerateColorMaps(zoneBitmap, reader.SortedZoneColors);
            }
            else
            {
                // Create a map from to the default zones based on 10% size based on maximum depth
                // for the stage
                mapStatus0 = new Image<Gray,Byte>(MapHalfWidth * 2, MapHeight);

                // Read out the definition from the xml and add them to the map
                SetZoneMaps(reader.Zones);

                // Regenerate the bitmap picture used to present the map! 
                GenerateZoneBitmap();
            }

            // Generate area maps from data
            GenerateMaps();
            
            // Getting skeleton updates
            sd.SkeletonUpdated += new EventHandler<SkeletonDataFlowEventArg>(OnSkeletonUpdated);
        }
        #endregion
        #region "Presentation methods"

        /// <summary>
        /// Creates the bitmap presenting the zone map.
        /// </summary>
        private void GenerateZoneBitmap()
        {
            Color[] colors = 
            {
                Color.Red,
                Color.Blue,
                Color.ForestGreen,
                Color.Yellow,
                Color.Orange,
                Color.Purple,
                Color.Green,
                Color.Orange
            };

            // Zone ids wrap around the eight colours, so id 9 gets the same colour as id 1 (9 % 8
            // = 1).
            Image<Gray, Byte> r = mapStatus0.Convert<Byte>(delegate(Byte b) { return (Byte)colors[b % colors.Length].R; });
            Image<Gray, Byte> g = mapStatus0.Convert<Byte>(delegate(Byte b) { return (Byte)colors[b % colors.Length].G; });
            Image<Gray, Byte> bl= mapStatus0.Convert<Byte>(delegate(Byte b) { return (Byte)colors[b % colors.Length].B; });

            zoneBitmap = new Image<Rgb, byte>(new Image<Gray, byte>[]{r, g, bl});
        }

        /// <summary>
        /// Retrieve the zone bitmap
        /// </summary>
		/// <returns>A bitmap representing the zone map</returns>
        public Image<Rgb, Byte> GetZoneBitmap()
        {
            return zoneBitmap;
        }
        #endregion


        #region "Read Zone definitions from file"
        /// <summary>
        /// Sets up the zone map from the given zone definitions
        /// </summary>
        public void SetZoneMaps(Dictionary<int, Point[]> zones)
        {
            // Each call replaces the whole base map; zones not in the given dictionary fall back
            // to 0.
            mapStatus0 = new Image<Gray,byte>(MapHalfWidth * 2, MapHeight);

            // Create map with id for each zone based on the definitions given, set default maps
            // id will be indicated in each map
            foreach (KeyValuePair<int, Point[]> item in zones)
            {
                // If we have definitions to draw for the zone
                if (item.Value != null)
                {
                    // Shift the points so that x == 0 lies in the middle of the map
                    List<Point> list = new List<Point>();
                    foreach (Point p in item.Value)
                        list.Add(new Point(p.X + MapHalfWidth, p.Y));

                    // Zones are drawn in dictionary order, so where polygons overlap the one drawn
                    // last wins. Ids above 255 do not fit in a Byte pixel.
                    mapStatus0.FillConvexPoly(list.ToArray(), new Gray(item.Key));
                }
            }

            // Rebuild the presentation bitmap and the per-zone maps from the new base map
            GenerateZoneBitmap();
            lock (this) GenerateMaps();
        }
        #endregion
		#region "Get user position handling"

        /// <summary>
        /// Handles the skeleton updates and assigns each user to a zone
        /// </summary>
        /// <param name="sender">SkeletonDetectorNI</param>
        /// <param name="e">Skeleton tracking data</param>
        void OnSkeletonUpdated(object sender, SkeletonDataFlowEventArg e)
        {
            // The user map is replaced as a whole under this lock; GetZone reads it without
            // locking.
            lock (this)
            {
                // If we don't have a skeleton clear map and exit
                if (e.IsNullResult)
                {
                    // With no skeletons, every user reports zone 0 until the next update.
                    userMap.Clear();
                    return;
                }

                Dictionary<int, int> newUserMap = new Dictionary<int, int>();

                foreach (Skeleton skeleton in e.Skeletons)
                {
                    // x and z are grid cells, 10 units each. x is shifted so that 0 is the middle
                    // of the grid. With MapHalfWidth 225, X = -2250 gives (-2250 + 2250 + 5) / 10
                    // = 0, and Z = 1234 gives 123.
                    int x = 0, z = 0;

                    // Calculate the "real world" (x,z) translatted onto a 2D-map 

                    // These are real-world points
                    // First try the torso, next the neck, and then the head.
                    if (skeleton.Joints[JointNameEnum.Torso].IsAvailable)
                    {
                        x = (int)((skeleton.Joints[JointNameEnum.Torso].PositionRealWorld.X + MapHalfWidth * 10 + 5) / 10);
                        z = (int)((skeleton.Joints[JointNameEnum.Torso].PositionRealWorld.Z + 5) / 10);
                    }
                    else if (skeleton.Joints[JointNameEnum.Neck].IsAvailable)
                    {
                        x = (int)((skeleton.Joints[JointNameEnum.Neck].PositionRealWorld.X + MapHalfWidth * 10 + 5) / 10);
                        z = (int)((skeleton.Joints[JointNameEnum.Neck].PositionRealWorld.Z + 5) / 10);
                    }
                    else if (skeleton.Joints[JointNameEnum.Head].IsAvailable)
                    {
                        x = (int)((skeleton.Joints[JointNameEnum.Head].PositionRealWorld.X + MapHalfWidth * 10 + 5) / 10);
                        z = (int)((skeleton.Joints[JointNameEnum.Head].PositionRealWorld.Z + 5) / 10);
                    }
                    // No usable joint: default zone
                    else
                    {
                        // Add throws on a duplicate UserId within one frame.
                        newUserMap.Add(skeleton.UserId, 0);
                        continue;
                    }

                    // Check if position is out of bounds
                    if (x < 0 || x >= MapHalfWidth * 2 || z < 0 || z >= MapHeight)
                    {
                        // Anything outside the grid counts as zone 0.
                        newUserMap.Add(skeleton.UserId, 0);
                        continue;
                    }

                    // Get the map id for the current skeleton user
                    int mapId = 0;
                    // The lookup uses the zone from the previous frame. That zone's dilated map
                    // lets the user stay in it within Tolerance pixels of its edge, which damps
                    // flicker at borders.
                    if (userMap.ContainsKey(skeleton.UserId)) mapId = userMap[skeleton.UserId];

                    // get the value in the specific map at the specific position (x,z) for the active map
                    // Values: (0) should be replaced with the value in the default map
                    int val = maps[mapId].Data[z, x, 0];
                    // 0 in the dilated map means the user is outside the sticky zone, so the
                    // undilated base map decides.
                    if (val == 0) val = mapStatus0.Data[z, x, 0];

                    // Add it to the new user map
                    newUserMap.Add(skeleton.UserId, val);
                }

                userMap = newUserMap;
            }
        }

        /// <summary>
        /// Retrieve the user position
        /// </summary>
        /// <param name="user">The user</param>
        /// <returns>The zone of the user or 0 if the user is unknown</returns>
        public int GetZone(int user)
        {
            if (userMap.ContainsKey(user)) return userMap[user];

            return 0;
        }
		#endregion

		#region "Zone map managament"

        /// <summary>
        /// Generate maps for each defined zone in order to help detect whether
        /// a user is located in a specific zone based on threashold value and maximum depth
        /// value
        /// </summary>
        private void GenerateMaps()
        {
            // Rebuilds from mapStatus0, so the base map must already exist before this runs.
            maps = new Dictionary<int, Image<Gray, Byte>>();
            DenseHistogram zoneHistogram = new DenseHistogram(256, new RangeF(0.0f, 256.0f));
            zoneHistogram.Calculate(new[] { mapStatus0 }, true, null);
            
            // Add default value
            maps.Add(0, mapStatus0);

            // For each bin in the histogram, i.e. for each zone starting from id 1
            for (int i = 1; i <= 255; i++)
            {
                // Get the bin-element value. This denotes the "area" of the current map
                float val = (float)zoneHistogram.MatND.ManagedArray.GetValue(i);
                // Only zone ids that actually have pixels get a map; 0 is reserved for the base
                // map.
                if ( val > 0)
                {
                    // Generate map for the current zone, dilate the map with specified
                    // tolerance, and add it to the maps dictionary
                    Image<Gray, Byte> map = mapStatus0.Convert<Byte>(delegate(Byte b) { return b == i ? (Byte) i : (Byte) 0; }).Dilate(Tolerance);
                    maps.Add(i, map);
                }

            }
        }

        /// <summary>
        /// Generate color maps from a color image
        /// </summary>
        /// <param name="colorImg"></param>
        /// <param name="zoneColors"></param>
        private void GenerateColorMaps(Image<Rgb,byte> colorImg, Dictionary<int, int> zoneColors)
        {
            maps = new Dictionary<int, Image<Gray, Byte>>();

            // Detect colors in bitmap
            // White (0xffffff) is used for the outside border and treated as zone 0 "Out Of Bounds"
            Dictionary<int, int> cc = new Dictionary<int, int>();
            // This first pass only collects the distinct colours; cc is rewritten to colour -> id
            // further down.
            for (int y = 0; y < colorImg.Height; y++)
                for (int x = 0; x < colorImg.Width; x++)
                {
                    int r = colorImg.Data[y, x, 0];
                    int g = colorImg.Data[y, x, 1];
                    int b = colorImg.Data[y, x, 2];
                    // Packs the pixel as 0xRRGGBB, the same layout as the hex colours read from
                    // the XML.
                    int color = r << 16 | g << 8 | b;
                    cc[color] = color;
                }


            // Colours from the XML are used only if every one of them appears in the image;
            // otherwise ids are handed out in order of discovery.
            bool shouldUseSpecifiedColors = zoneColors != null && zoneColors.Count > 0;
            if (zoneColors != null && zoneColors.Count > 0)
            {
                foreach (int color in zoneColors.Values)
                {
                    if (!cc.ContainsKey(color))
                    {
                        shouldUseSpecifiedColors = false;
                        break;
                    }
                }
            }

            // Arbitrary assign zones
            int idx = 0;
            int[] colors = new int[cc.Count];
            foreach (int c in cc.Keys) colors[idx++] = c;
            

            // Move white to the front (will be assigned as Out Of Bounds zone)
            idx = 1;
            // The loop starts at 1, so white is only moved if it is not already first. With fewer
            // than 256 colours, ids then fit in a byte.
            for (; idx < cc.Count; idx++)
            {
                if (colors[idx] == 0xffffff)
                {
                    int c = colors[0];
                    colors[0] = colors[idx];
                    colors[idx] = c;
                }
            }
            idColorMap = new Dictionary<int, int>();

            // Create a mapping between colors and zones
            Dictionary<int, int> reversMapping = new Dictionary<int, int>();

            if (shouldUseSpecifiedColors)
            {
                // This overwrites whatever the XML gave for id 0 and changes the caller's
                // dictionary in place.
                zoneColors[0] = 0xffffff;
                idColorMap = zoneColors;
                foreach (KeyValuePair<int, int> item in zoneColors)
                    reversMapping[item.Value] = item.Key;
            }
            else
            {
                for (idx = 0; idx < colors.Length; idx++)
                {
                    // Outside the specified-colour case, ids follow colour order with white as 0.
                    // A 257th colour would wrap when cast to Byte.
                    cc[colors[idx]] = idx;
                    idColorMap[idx] = colors[idx];
                }
            }

            mapStatus0 = new Image<Gray, byte>(colorImg.Width, colorImg.Height);

            for (int y = 0; y < colorImg.Height; y++)
            {
                for (int x = 0; x < colorImg.Width; x++)
                {
                    int r = colorImg.Data[y, x, 0];
                    int g = colorImg.Data[y, x, 1];
                    int b = colorImg.Data[y, x, 2];
                    int color = r << 16 | g << 8 | b;
                    int c = cc[color];

                    if (shouldUseSpecifiedColors)
                    {
                        if (reversMapping.ContainsKey(color))
                        {
                            c = reversMapping[color];
                        }
                        else
                        {
                            // Image colours not listed in the XML fall into zone 0.
                            c = 0;
                        }

                    }

                    mapStatus0.Data[y, x, 0] = (Byte)c;
                }
            }

        }
		#endregion
	}
}
