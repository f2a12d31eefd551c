namespace NextDesignerWPF.Messengers
{
    /// <summary>
    /// These strings travel across the WebView2 boundary. They must match the names the web
    /// viewport uses exactly.
    /// </summary>
    public static class MessageType
    {
        public const string READY = "READY";

        public const string IFRAME_READY = "IFRAME_READY";

        public const string ExportJson = "EXPORT_JSON";

        public const string RESIZE = "RESIZE";

        /// <summary>
        /// 清空场景
        /// </summary>
        public const string SCENEMANGER_CLEARSCENE = "SCENEMANGER_CLEARSCENE";

        /// <summary>
        /// 加载元素场景
        /// </summary>
        public const string VIEWPORT_LOADELEMENTSCENE = "VIEWPORT_LOADELEMENTSCENE";

        /// <summary>
        /// 通过GUID 选中对象
        /// </summary>

        public const string SELECT_OBJECT_BY_GUID = "SELECT_OBJECT_BY_GUID";

        /// <summary>
        /// 设置相机视角
        /// </summary>
        public const string CAMERA_SET_VIEW = "CAMERA_SET_VIEW";

        /// <summary>
        /// 调整相机视角到全显
        /// </summary>
        public const string ZoomExtents = "ZoomExtents";

        //** INTENTIONAL EVENTS**//

        public const string VIEWPORT_READY = "VIEWPORT_READY";

        // Message sent when the selection changed into the viewport, the payload is a json with the selection info
        public const string SELECTION_CHANGED = "SELECTION_CHANGED";

        //** INTERNAL EVENTS **//

        public static string MODE = "MODE";

    }
}
