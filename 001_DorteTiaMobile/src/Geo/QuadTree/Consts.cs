/*
 * Holds one shared integer constant, kNodeCapacity, which is set to eight.
 */
namespace DorteTia.Mobile.Geo.QuadTree
{
    public class Consts
    {
        public const int kNodeCapacity = 8;
    }
}
