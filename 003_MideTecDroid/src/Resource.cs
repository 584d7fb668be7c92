namespace MideTec.Droid
{
    public partial class Resource
    {
        public class Drawable
        {
            // aapt resource value: 0x7F070000
            public const int cluster = 2131165184;
            // aapt resource value: 0x7F070001
            public const int icon_end = 2131165185;
            // aapt resource value: 0x7F070002
            public const int icon_start = 2131165186;
            // aapt resource value: 0x7F070003
            public const int truck_loading = 2131165187;
            // aapt resource value: 0x7F070004
            public const int truck_moving = 2131165188;
            // aapt resource value: 0x7F070005
            public const int truck_stopped = 2131165189;
            // aapt resource value: 0x7F070006
            public const int truck_unloading = 2131165190;
        }

        public class Id
        {
            // aapt resource value: 0x7F080000
            public const int txtClusterTitle = 2131230720;
            // aapt resource value: 0x7F080001
            public const int txtFechaHora = 2131230721;
        }

        public class Layout
        {
            // aapt resource value: 0x7F0B0000
            public const int info_window = 2131427328;
            // aapt resource value: 0x7F0B0001
            public const int info_window_cluster = 2131427329;
            // aapt resource value: 0x7F0B0002
            public const int info_window_touch = 2131427330;
        }
    }
}
