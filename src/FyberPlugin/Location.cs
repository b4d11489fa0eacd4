/*
 * A plain longitude and latitude pair, both held as doubles.
 */
namespace FyberPlugin 
{
	public class Location 
	{
		public double Long { get; set; }

		public double Lat { get; set; }
	}
}
