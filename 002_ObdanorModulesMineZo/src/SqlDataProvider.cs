/*
 * The SQL Server implementation of DataProvider. The constructor reads the connection string,
 * object qualifier and database owner from DotNetNuke's "data" provider configuration. Each CRUD
 * method calls a stored procedure whose name combines owner, object qualifier, the "Obdanor_"
 * module prefix and the operation name, passing the arguments in order.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using DotNetNuke.Common.Utilities;
using DotNetNuke.Framework.Providers;
using Microsoft.ApplicationBlocks.Data;

namespace Obdanor.Modules.MineZo
{
	public class SqlDataProvider : DataProvider
	{
		#region "Private Members"

		const string ProviderType = "data";
        const string ModuleQualifier = "Obdanor_";

		private ProviderConfiguration _providerConfiguration = ProviderConfiguration.GetProviderConfiguration(ProviderType);
		private string _connectionString;
		private string _providerPath;
		private string _objectQualifier;
		private string _databaseOwner;
		#endregion
		
		#region "Constructors"
		
		public SqlDataProvider()
		{
            // Reads the attributes of whichever provider is configured as default for the "data"
            // type.
            Provider objProvider = ((Provider)(_providerConfiguration.Providers[_providerConfiguration.DefaultProvider]));
			// Read the configuration specific information for this provider
			_connectionString = DotNetNuke.Common.Utilities.Config.GetConnectionString();
			// The site-wide connection string is used first; the provider's own connectionString
			// attribute is the fallback when that is empty.
			if (_connectionString == "")
			{
				_connectionString = objProvider.Attributes["connectionString"];
			}
			
			_providerPath = objProvider.Attributes["providerPath"];
			_objectQualifier = objProvider.Attributes["objectQualifier"];
			
			// An underscore is appended when missing so names join cleanly: "dnn" becomes "dnn_".
			// An empty qualifier stays empty.
			if (_objectQualifier != "" & _objectQualifier.EndsWith("_") == false) 
			{
				_objectQualifier += "_";
			}
			
			_databaseOwner = objProvider.Attributes["databaseOwner"];
			
			// Likewise a dot is appended to the owner, so "dbo" becomes "dbo.".
			if (_databaseOwner != "" & _databaseOwner.EndsWith(".") == false) 
			{
				_databaseOwner += ".";
			}
			
		}
		#endregion
		
		#region "Properties"
		
		public string ConnectionString
		{
			get
			{
				return _connectionString;
			}
		}
		
		public string ProviderPath
		{
			get
			{
				return _providerPath;
			}
		}
		
		public string ObjectQualifier
		{
			get
			{
				return _objectQualifier;
			}
		}
		
		public string DatabaseOwner
		{
			get
			{
				return _databaseOwner;
			}
		}
        #endregion

        #region ++ Methods ++

        private string GetFullyQualifiedName(string name)
        {
            // With owner "dbo." and qualifier "dnn_", "GetMineZos" becomes
            // "dbo.dnn_Obdanor_GetMineZos". With both empty it is "Obdanor_GetMineZos".
            return DatabaseOwner + ObjectQualifier + ModuleQualifier + name;
        }

        private Object GetNull(Object Field)
        {
            // Returns DBNull.Value when Field equals DotNetNuke's null marker for its type;
            // otherwise it returns Field unchanged.
            return Null.GetNull(Field, DBNull.Value);
        }
        #endregion
        #region ++ CRUD ++

        public override IDataReader GetMineZos(int ModuleId)
        {
            // SqlHelper treats the name as a stored procedure and assigns the trailing values to
            // its parameters by position, so their order must match the procedure's parameter
            // order.
            return SqlHelper.ExecuteReader(ConnectionString, GetFullyQualifiedName("GetMineZos"), ModuleId);
        }

        public override IDataReader GetMineZo(int ModuleId, int ItemId)
        {
            return SqlHelper.ExecuteReader(ConnectionString, GetFullyQualifiedName("GetMineZo"), ModuleId, ItemId);
        }

        public override void AddMineZo(int ModuleId, string Content, int UserId)
        {
            // Arguments go in the order module id, content, user id; UpdateMineZo below inserts
            // the item id after the module id.
            SqlHelper.ExecuteNonQuery(ConnectionString, GetFullyQualifiedName("AddMineZo"), ModuleId, Content, UserId);
        }

        public override void UpdateMineZo(int ModuleId, int ItemId, string Content, int UserId)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString, GetFullyQualifiedName("UpdateMineZo"), ModuleId, ItemId, Content, UserId);
        }

        public override void DeleteMineZo(int ModuleId, int ItemId)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString, GetFullyQualifiedName("DeleteMineZo"), ModuleId, ItemId);
        }
        
        #endregion
	}
	
}
