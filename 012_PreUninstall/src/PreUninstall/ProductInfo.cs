namespace PreUninstall {
    public static class ProductInfo {
        public static ProductTypeEnum ProductType;
        public static SetupTypeEnum SetupType;
        /// <summary>
        /// Recomputed on each read, so it follows later changes to ProductType.
        /// </summary>
        public static string Name {
            get { return GetProductname(); }
        }
        
        /// <summary>
        /// Only RemoteDesktop maps to the client name; every other type, including any unlisted
        /// value, falls through to "RemotePC".
        /// </summary>
        private static string GetProductname() {
            if (ProductType== ProductTypeEnum.RemoteDesktop)
	        {
                return "RemoteDesktop Client";
	        }
            return "RemotePC";
        }
    }
}
