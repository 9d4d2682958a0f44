/*
 * Runs the reorg class end to end against the PostgreSQL database that datastores.json names under
 * Default. Each test first rebuilds schema gam from gam-before.sql plus its own seed SQL, then
 * counts columns, constraints and rows. The tests share that schema, the static
 * GXReorganization.Options, the process-wide console output and the reorg.status file that
 * ReorgExecute keeps beside the binaries, so parallel runs are turned off. The constructor resets
 * Options and captures output before each test, and a test sets its own options after that.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using GeneXus.Reorg;
using Jalnora.Security.API;
using Npgsql;
using Xunit;
[assembly: CollectionBehavior(DisableTestParallelization = true)]
namespace Tests
{
   public class ReorgTests
   {
      /// <summary>
      /// xUnit builds a new instance for each test, so each test reads only the console output
      /// written during its own run.
      /// </summary>
      StringWriter output = new StringWriter() ;
      public ReorgTests( )
      {
         // Options is static, so without this reset a flag such as -nocheck would carry over into
         // the next test.
         GXReorganization.Options = new String[] {} ;
         Console.SetOut(output) ;
      }

      /// <summary>
      /// Reads the same Default connection string that DataStoreUtil.LoadDataStores registers, so
      /// the assertions look at the database the reorganization changed.
      /// </summary>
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
         // PostgreSQL folds unquoted names to lower case, so callers match 'userprop', while
         // "User" was created quoted and keeps its capital.
         return Scalar("SELECT COUNT(*) FROM information_schema.columns WHERE table_schema = 'gam' AND " + where) ;
      }

      static void OldSchema( String rows )
      {
         // CASCADE removes whatever an earlier test left in gam. The rows argument is extra SQL
         // that runs in the same batch and may be empty.
         Scalar("DROP SCHEMA IF EXISTS gam CASCADE ; " + File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "gam-before.sql")) + rows + " ; SELECT 0") ;
      }

      [Fact]
      public void UpgradesTheOldSchemaAndKeepsItsRows( )
      {
         OldSchema("INSERT INTO gam.\"User\" VALUES ('u1'), ('u2') ; INSERT INTO gam.RoleProp VALUES ('admin')") ;
         new reorg().execute() ;
         Assert.Equal(0L, Columns("character_maximum_length = 254")) ;
         // 17 columns are at 254 before the upgrade (see CountsOnly). The 18 at 2048 include
         // UserPropValue of the new UserProp table.
         Assert.Equal(18L, Columns("character_maximum_length = 2048")) ;
         Assert.Equal(5L, Columns("table_name = 'User' AND column_name IN ('usertotpsecretkey', 'usertotpenable', 'userrecpwdkeylastdate', 'userrecpwdkeymonthnumber', 'userrecpwdkeydailynumber')")) ;
         Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM information_schema.table_constraints WHERE table_schema = 'gam' AND table_name = 'userprop' AND constraint_type = 'PRIMARY KEY'")) ;
         // Two users plus one role property, so all 3 seeded rows must survive the upgrade.
         Assert.Equal(3L, Scalar("SELECT (SELECT COUNT(*) FROM gam.\"User\") + (SELECT COUNT(*) FROM gam.RoleProp)")) ;
      }

      [Fact]
      public void RefusesADatabaseAlreadyUpgraded( )
      {
         OldSchema("") ;
         new reorg().execute() ;
         reorg again = new reorg() ;
         again.execute() ;
         // The rerun does not throw. The failed check shows up in CheckError, with the text built
         // from GXM_column_exist.
         Assert.Equal("Column UserTOTPSecretKey already exists in table User", again.CheckError) ;
         // Either a table or a view named UserProp must block the upgrade.
         foreach ( String userProp in new String[] {"CREATE TABLE gam.UserProp (UserGUID CHAR(40))", "CREATE VIEW gam.UserProp AS SELECT UserGUID FROM gam.\"User\""} )
         {
            OldSchema(userProp) ;
            reorg refused = new reorg() ;
            refused.execute() ;
            Assert.Equal("Table UserProp already exists", refused.CheckError) ;
            // After a refusal nothing is altered: 17 columns stay at 254 and "User" keeps its
            // single column.
            Assert.Equal(17L, Columns("character_maximum_length = 254")) ;
            Assert.Equal(1L, Columns("table_name = 'User'")) ;
         }
      }

      [Fact]
      public void CountsOnly( )
      {
         GXReorganization.Options = new String[] {"-recordcount"} ;
         OldSchema("INSERT INTO gam.UserAtt VALUES ('a'), ('b')") ;
         new reorg().execute() ;
         Assert.Contains("UserAtt: 2 records", output.ToString()) ;
         Assert.Contains("UserRepositoryProp: 0 records", output.ToString()) ;
         Assert.Equal(17L, Columns("character_maximum_length = 254")) ;
         Assert.Equal(0L, Columns("table_name = 'userprop'")) ;
      }

      [Fact]
      public void WithoutTheCheckCreatesUserPropAnew( )
      {
         // Skipping the check lets the upgrade replace the existing UserProp with 4 columns and
         // none of its old rows.
         GXReorganization.Options = new String[] {"-nocheck"} ;
         OldSchema("CREATE TABLE gam.UserProp (UserGUID CHAR(40)) ; INSERT INTO gam.UserProp VALUES ('u1')") ;
         new reorg().execute() ;
         Assert.Equal(4L, Columns("table_name = 'userprop'")) ;
         Assert.Equal(1L, Columns("table_name = 'userprop' AND column_name = 'userpropvalue' AND character_maximum_length = 2048")) ;
         Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM gam.UserProp")) ;
      }

      [Fact]
      public void ResumesAfterTheBlockThatFailed( )
      {
         GXReorganization.Options = new String[] {"-nocheck"} ;
         OldSchema("ALTER TABLE gam.\"User\" ADD UserTOTPEnable BOOLEAN") ;
         // Blocks run with DoNotWrapExceptions, so the PostgresException reaches the test
         // unwrapped. The failed block's id is not appended to reorg.status, and the file is kept.
         Assert.Throws<PostgresException>(() => new reorg().execute()) ;
         // SubmitAll prints a block's message before running it, so the last line of output names
         // the block that failed.
         Assert.EndsWith("Updating table User" + Environment.NewLine, output.ToString()) ;
         Scalar("ALTER TABLE gam.\"User\" DROP UserTOTPEnable ; SELECT 0") ;
         // With -resume, blocks already listed in reorg.status are skipped, so the first message
         // printed is the failed block's message again.
         GXReorganization.Options = new String[] {"-resume"} ;
         output.GetStringBuilder().Clear() ;
         new reorg().execute() ;
         Assert.StartsWith("Updating table User" + Environment.NewLine, output.ToString()) ;
         Assert.Equal(0L, Columns("character_maximum_length = 254")) ;
         Assert.Equal(18L, Columns("character_maximum_length = 2048")) ;
      }

   }

}
