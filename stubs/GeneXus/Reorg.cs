// Stand-in for the GeneXus .NET runtime: the base of a reorganization, the runner of its blocks, and its messages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using GeneXus.Application;
namespace GeneXus.Reorg
{
   public abstract class GXReorganization
   {
      public static String[] Options = new String[] {} ;
      protected IGxContext context ;
      protected bool IsMain ;
      protected ReorgExecute ReorgExecute ;
      public String CheckError ;
      protected GXReorganization( )
      {
         ReorgExecute = new ReorgExecute(this) ;
      }

      public abstract void initialize( ) ;

      public abstract void cleanup( ) ;

      protected internal bool IsResumeMode( )
      {
         return Array.IndexOf(Options, "-resume") >= 0 ;
      }

      protected bool MustRunCheck( )
      {
         return Array.IndexOf(Options, "-nocheck") < 0 ;
      }

      protected bool PrintOnlyRecordCount( )
      {
         return Array.IndexOf(Options, "-recordcount") >= 0 ;
      }

      protected void PrintRecordCount( String table ,
                                       int count )
      {
         Console.WriteLine(String.Format("{0}: {1} records", table, count)) ;
      }

      protected void SetCheckError( String msg )
      {
         CheckError = msg ;
      }

      protected void SetMsg( int id ,
                             String msg )
      {
         ReorgExecute.Messages[id] = msg ;
      }

   }

   public class ReorgExecute
   {
      protected GXReorganization reorg ;
      protected SortedDictionary<int, (String, Object[])> blocks = new SortedDictionary<int, (String, Object[])>() ;
      internal Dictionary<int, String> Messages = new Dictionary<int, String>() ;
      public ReorgExecute( GXReorganization reorg )
      {
         this.reorg = reorg ;
      }

      public void RegisterBlockForSubmit( int id ,
                                          String method ,
                                          Object[] parms )
      {
         blocks[id] = (method, parms) ;
      }

      public void SubmitAll( )
      {
         String status = Path.Combine(AppContext.BaseDirectory, "reorg.status") ;
         if ( ! reorg.IsResumeMode( ) )
         {
            File.Delete(status) ;
         }
         String[] done = File.Exists(status) ? File.ReadAllLines(status) : new String[] {} ;
         try
         {
            foreach ( KeyValuePair<int, (String method, Object[] parms)> block in blocks )
            {
               if ( Array.IndexOf(done, block.Key.ToString()) < 0 )
               {
                  Console.WriteLine(Messages[block.Key]) ;
                  reorg.GetType().GetMethod(block.Value.method).Invoke(reorg, BindingFlags.DoNotWrapExceptions, null, block.Value.parms, null) ;
                  File.AppendAllText(status, block.Key + Environment.NewLine) ;
               }
            }
            File.Delete(status) ;
         }
         finally
         {
            blocks.Clear() ;
         }
      }

   }

}

namespace GeneXus.Resources
{
   public class GXResourceManager
   {
      static Dictionary<String, String> messages = new Dictionary<String, String>() {
         {"GXM_fileupdate", "Updating table {0}"} ,
         {"GXM_filecrea", "Creating table {0}"} ,
         {"GXM_column_exist", "Column {0} already exists in table {1}"} ,
         {"GXM_table_exist", "Table {0} already exists"}
      } ;
      public static String GetMessage( String id ,
                                       Object[] args )
      {
         return String.Format(messages[id], args) ;
      }

   }

}
