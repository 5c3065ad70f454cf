using System.Collections.Generic;
using SQLite;

namespace OzQuake
{
    /// <summary>
    /// The tables of BoundariesCoords.db: a layer holds lines (MyLine.LayerId) and a line holds
    /// points (MyPoint.LineId).
    /// </summary>
    public class MyLayer
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Name { get; set; }

        [Ignore]
        public List<MyLine> Lines { get; set; } = new List<MyLine>();

        public void Add(MyLine line)
        {
            line.LayerId = Id;
            Lines.Add(line);
        }
    }

    public class MyLine
    {
        [PrimaryKey]
        public int Id { get; set; }
        public int LayerId { get; set; }

        [Ignore]
        public List<MyPoint> Points { get; set; } = new List<MyPoint>();

        /// <summary>
        /// x is the longitude and y the latitude.
        /// </summary>
        public void Add(double x, double y)
        {
            Points.Add(new MyPoint { LineId = Id, X = x, Y = y });
        }
    }

    public class MyPoint
    {
        [PrimaryKey]
        public int Id { get; set; }
        public int LineId { get; set; }
        /// <summary>
        /// The longitude.
        /// </summary>
        public double X { get; set; }
        /// <summary>
        /// The latitude.
        /// </summary>
        public double Y { get; set; }
    }
}
