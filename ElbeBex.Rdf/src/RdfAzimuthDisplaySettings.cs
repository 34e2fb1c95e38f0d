/*
 * Holds the path lifetime that the main page loads and saves as a user setting.
 */
using System;

namespace ElbeBex.Rdf
{
    public class RdfAzimuthDisplaySettings
    {
        public TimeSpan PathLifeTime { get; set; }
    }
}
