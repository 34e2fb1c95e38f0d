/*
 * Keeps a host device's point and passes changes to the host's node server, which queues a path
 * update for every neighbour except the given direction.
 */
namespace Tormeno.Net
{
    public class APath
    {
        public Driver.URB.Point Point { get; private set; }
        public bool isStatic { get; set; }

        public APath(iVirtualDevice host)
        {
            Host = host;
            Point = new Driver.URB.Point();
            isStatic = false;
        }

        public iVirtualDevice Host { get; private set; }

        /// <summary>
        /// Static paths ignore updates, and the node server is told only when Point.update reports
        /// a change.
        /// </summary>
        public bool autoUpdate(int directionID, Driver.URB.Point pnt)
        {
            if (isStatic)
            {
                return false;
            }

            if(!Point.update(directionID, pnt))
            {
                return false;
            }

            Host.NodeServer.updateAbsPath(directionID);

            return false;
        }

        public void setup(bool statical, Driver.URB.Point pnt)
        {
            isStatic=statical;
            Point.copyFrom(pnt);
            // Passing direction 0 means a neighbour on direction 0 gets no path update task.
            Host.NodeServer.updateAbsPath(0);
        }
    }
}
