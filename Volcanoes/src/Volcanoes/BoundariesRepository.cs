/*
 * Copies the bundled BoundariesCoords.db to the Personal folder once and rebuilds its contents as
 * OzQuake.MyLayer objects. Each layer gets its MyLine rows, and each line is refilled point by
 * point from its MyPoint rows. The resulting layer list is cached in a static field, and later
 * calls return it without touching the database.
 */
using System;
using SQLite;
using System.IO;
using System.Collections.Generic;

namespace Volcanoes
{
    public class BoundariesRepository
    {
        const string DatabaseName = "BoundariesCoords.db";
        /// <summary>
        /// The cached layers: null until a load succeeds, and reset to null when a load fails.
        /// </summary>
        static List<OzQuake.MyLayer> myLayers;

        static string GetDatabasePath()
        {
            var documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            return documentsPath + "/" + DatabaseName;
        }

        /// <summary>
        /// An existing file is never replaced, so a changed bundled database is not picked up.
        /// </summary>
        public static void EnsureDatabase()
        {
            var resourceStream = AssetsHelper.Assets.Open(DatabaseName);
            
            var databasePath = GetDatabasePath();
            if (File.Exists(databasePath))
            {
               resourceStream.Close();
               return;                
            }
            if (!File.Exists(databasePath))
            {
                var databaseFileStream = File.Create(databasePath);
                // A copy that fails part-way leaves no file, so the next run copies again.
                try { resourceStream.CopyTo(databaseFileStream); }
                catch { databaseFileStream.Close(); File.Delete(databasePath); throw; }
                if (databaseFileStream != null) databaseFileStream.Close();
            }
            if (resourceStream != null) resourceStream.Close();
        }

        public static List<OzQuake.MyLayer> GetPolyLinesFromDatabase()
        {
            Console.WriteLine("GetPolyLinesFromDatabase");
            // The cache is stored before lines are added and dropped again on a failure, so a
            // later call loads the layers anew.
            if (myLayers != null)
                return myLayers;
            
            // Sits outside the try, so a copy failure reaches the caller instead of producing an
            // empty list.
            EnsureDatabase();
            DateTime start = DateTime.Now;
            
            string databasePath = GetDatabasePath();
            try
            {
                // The connection is local and is disposed when the try block ends.
                using var connection = new SQLiteConnection(databasePath, true);

                myLayers = connection.Query<OzQuake.MyLayer>("select * from MyLayer");
                List<OzQuake.MyLayer> results = new List<OzQuake.MyLayer>();
                foreach (var layer in myLayers)
                {
                    // Runs one query per layer and one per line, so load time grows with the
                    // number of lines.
                    var lines = connection.Query<OzQuake.MyLine>("select * from MyLine where LayerId = ?", layer.Id);
                    foreach (var line in lines)
                    {
                        // A fresh MyLine receives the points through Add(X, Y) and is attached to
                        // the layer; the queried row is used only for its Id.
                        OzQuake.MyLine nline = new OzQuake.MyLine();

                        var points = connection.Query<OzQuake.MyPoint>("select * from MyPoint where LineId = ?", line.Id);
                        foreach (var p in points)
                        {
                            nline.Add(p.X, p.Y);
                        }
                        layer.Add(nline);
                    }
                    results.Add(layer);
                }
            
                Console.WriteLine("GetPolyLinesFromDatabase completed: " + DateTime.Now.Subtract(start).ToString());
                return myLayers;
            }
            catch (Exception)
            {
                myLayers = null;
                // Callers get an empty list on failure, not null.
                return new List<OzQuake.MyLayer>();
            }
        }
    }
}
