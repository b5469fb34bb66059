/*
 * Carries an RGB image for one timestamp; it is flagged as a null result only when the image is
 * null.
 */
using System;
using Emgu.CV;
using Emgu.CV.Structure;

namespace Privero.Components.Common.Dataflow
{
	public class ImageDataFlowEventArg : DataFlowEventArg
	{
	    public Image<Rgb, Byte> Image { get; private set; }
	    	
		public ImageDataFlowEventArg(Image<Rgb, Byte> image, long timestamp) : base(timestamp)
		{			
			if(image==null)
			{
				IsNullResult = true;
			}
			else
			{
				IsNullResult = false;
			}
			
			Image = image;
		}
	}	
}
