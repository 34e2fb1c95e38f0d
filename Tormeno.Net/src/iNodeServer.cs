/*
 * Node server settings and actions. Active mode, net time serving and metrics serving can each be
 * set, the last two with their own int timeout. Directions are connected and disconnected by id,
 * and echo, net time and abs path are updated, the last two for a given direction.
 */
namespace Tormeno.Net
{
    public interface iNodeServer
    {
        bool ActiveMode { get; set; }

        bool NetTimeServer { get; set; }
        int UpdateNetTimeTimeout { get; set; }
        bool MetricsServer { get; set; }
        int UpdateMetricsTimeout { get; set; }

        void connectDirection(int dirID);
        void disconnectDirection(int dirID);

        void updateEcho();
        void updateNetTime(int update_dir);
        void updateAbsPath(int update_dir);
    }
}
