using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Jalnora.Security.API;
using Npgsql;
using Xunit;
[assembly: CollectionBehavior(DisableTestParallelization = true)]
namespace Tests
{
   public class ReorgTests
   {
      static NpgsqlDataSource db = NpgsqlDataSource.Create(JsonSerializer.Deserialize<Dictionary<String, String>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "datastores.json")))["Default"]) ;
      static long Scalar( String stmt )
      {
         using ( NpgsqlCommand cmd = db.CreateCommand(stmt) )
         {
            return Convert.ToInt64(cmd.ExecuteScalar()) ;
         }
      }

      static long Columns( String where )
      {
         return Scalar("SELECT COUNT(*) FROM information_schema.columns WHERE table_schema = 'gam' AND " + where) ;
      }

      static void OldSchema( String rows )
      {
         Scalar("DROP SCHEMA IF EXISTS gam CASCADE ; " + File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "gam-before.sql")) + rows + " ; SELECT 0") ;
      }

      [Fact]
      public void UpgradesTheOldSchemaAndKeepsItsRows( )
      {
         OldSchema("INSERT INTO gam.\"User\" VALUES ('u1'), ('u2') ; INSERT INTO gam.RoleProp VALUES ('admin')") ;
         new reorg().execute() ;
         Assert.Equal(0L, Columns("character_maximum_length = 254")) ;
         Assert.Equal(18L, Columns("character_maximum_length = 2048")) ;
         Assert.Equal(5L, Columns("table_name = 'User' AND column_name IN ('usertotpsecretkey', 'usertotpenable', 'userrecpwdkeylastdate', 'userrecpwdkeymonthnumber', 'userrecpwdkeydailynumber')")) ;
         Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM information_schema.table_constraints WHERE table_schema = 'gam' AND table_name = 'userprop' AND constraint_type = 'PRIMARY KEY'")) ;
         Assert.Equal(3L, Scalar("SELECT (SELECT COUNT(*) FROM gam.\"User\") + (SELECT COUNT(*) FROM gam.RoleProp)")) ;
      }

      [Fact]
      public void RefusesADatabaseAlreadyUpgraded( )
      {
         OldSchema("") ;
         new reorg().execute() ;
         reorg again = new reorg() ;
         again.execute() ;
         Assert.Equal("Column UserTOTPSecretKey already exists in table User", again.CheckError) ;
         foreach ( String userProp in new String[] {"CREATE TABLE gam.UserProp (UserGUID CHAR(40))", "CREATE VIEW gam.UserProp AS SELECT UserGUID FROM gam.\"User\""} )
         {
            OldSchema(userProp) ;
            reorg refused = new reorg() ;
            refused.execute() ;
            Assert.Equal("Table UserProp already exists", refused.CheckError) ;
            Assert.Equal(17L, Columns("character_maximum_length = 254")) ;
            Assert.Equal(1L, Columns("table_name = 'User'")) ;
         }
      }

   }

}
