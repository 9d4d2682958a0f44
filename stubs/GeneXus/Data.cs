// Stand-in for the GeneXus .NET runtime: data stores, statements and cursors, run on PostgreSQL through Npgsql.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text.Json;
using GeneXus.Application;
using Npgsql;
namespace GeneXus.Data
{
   public interface IGxDataStore
   {
      NpgsqlDataSource Db { get ; }
   }

   public class GxDataStore : IGxDataStore
   {
      public GxDataStore( String connectionString )
      {
         Db = NpgsqlDataSource.Create(connectionString) ;
      }

      public NpgsqlDataSource Db { get ; }
   }

   public class DataStoreUtil
   {
      public static void LoadDataStores( IGxContext context )
      {
         String settings = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "datastores.json")) ;
         foreach ( KeyValuePair<String, String> store in JsonSerializer.Deserialize<Dictionary<String, String>>(settings) )
         {
            ((GxContext) context).DataStores[store.Key] = new GxDataStore(store.Value) ;
         }
      }

   }

}

namespace GeneXus.Data.ADO
{
   [Flags]
   public enum GxErrorMask
   {
      GX_NOMASK = 0 ,
      GX_MASKLOOPLOCK = 1 ,
      GX_MASKDUPKEY = 2
   }

   public class GxCommand
   {
      protected NpgsqlCommand cmd ;
      public GxErrorMask ErrorMask ;
      public GxCommand( NpgsqlDataSource db ,
                        String stmt ,
                        IGxDataStore ds ,
                        int handle ,
                        bool hold ,
                        bool prepare ,
                        Object parms )
      {
         cmd = db.CreateCommand(stmt) ;
      }

      public void ExecuteStmt( )
      {
         cmd.ExecuteNonQuery() ;
      }

      public void Drop( )
      {
         cmd.Dispose() ;
      }

   }

}

namespace GeneXus.Data.NTier
{
   public class Cursor
   {
      public String Stmt ;
      public String[] Parms ;
      public Cursor( String stmt ,
                     params String[] parms )
      {
         Stmt = stmt ;
         Parms = parms ;
      }

   }

   public interface IDataStoreHelper
   {
      Cursor[] getCursors( ) ;

      void getResults( int cursor ,
                       IDataRecord rslt ,
                       Object[] buf ) ;

   }

   public interface IDataStoreProvider
   {
      void execute( int cursor ) ;

      void execute( int cursor ,
                    Object[] parms ) ;

      int getStatus( int cursor ) ;

      void readNext( int cursor ) ;

      void close( int cursor ) ;

   }

   public class DataStoreProvider : IDataStoreProvider
   {
      protected IGxDataStore ds ;
      protected IDataStoreHelper helper ;
      protected Cursor[] cursors ;
      protected Object[][] buffers ;
      protected NpgsqlDataReader[] readers ;
      protected int[] status ;
      public DataStoreProvider( IGxContext context ,
                                IDataStoreHelper helper ,
                                Object[][] buffers )
      {
         ds = context.GetDataStore("Default") ;
         this.helper = helper ;
         this.buffers = buffers ;
         cursors = helper.getCursors() ;
         readers = new NpgsqlDataReader[cursors.Length] ;
         status = new int[cursors.Length] ;
      }

      public void execute( int cursor )
      {
         execute(cursor, new Object[] {}) ;
      }

      public void execute( int cursor ,
                           Object[] parms )
      {
         NpgsqlCommand cmd = ds.Db.CreateCommand(cursors[cursor].Stmt) ;
         for ( int i = 0 ; i < parms.Length ; i++ )
         {
            cmd.Parameters.AddWithValue(cursors[cursor].Parms[i], parms[i]) ;
         }
         readers[cursor] = cmd.ExecuteReader() ;
         readNext(cursor) ;
      }

      public int getStatus( int cursor )
      {
         return status[cursor] ;
      }

      public void readNext( int cursor )
      {
         status[cursor] = readers[cursor].Read() ? 0 : 101 ;
         if ( status[cursor] == 0 )
         {
            helper.getResults(cursor, readers[cursor], buffers[cursor]) ;
         }
      }

      public void close( int cursor )
      {
         readers[cursor].Dispose() ;
      }

   }

}
