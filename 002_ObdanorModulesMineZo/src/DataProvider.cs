/*
 * Abstract data-access contract for the module's stored items. A single concrete provider is built
 * once, in the static constructor, and every caller, such as MineZoController, reaches it through
 * Instance().
 */
using System.Data;

using DotNetNuke;

namespace Obdanor.Modules.MineZo
{
	public abstract class DataProvider
	{
		private static DataProvider objProvider = null;

		#region "Abstract methods"

        public abstract IDataReader GetMineZos(int ModuleId);
        public abstract IDataReader GetMineZo(int ModuleId, int ItemId);
        public abstract void AddMineZo(int ModuleId, string Content, int UserId);
        public abstract void UpdateMineZo(int ModuleId, int ItemId, string Content, int UserId);
        public abstract void DeleteMineZo(int ModuleId, int ItemId);

        #endregion
		
		static DataProvider()
		{
			CreateProvider();
		}
		
		private static void CreateProvider()
		{
            // DotNetNuke reflection picks the concrete class from the configured "data" provider
            // and this namespace, and the result is cast to this base type.
            objProvider = (DataProvider)DotNetNuke.Framework.Reflection.CreateObject("data", "Obdanor.Modules.MineZo", "");
		}
		
		public static DataProvider Instance()
		{
			return objProvider;
		}
		
	}
	
}
