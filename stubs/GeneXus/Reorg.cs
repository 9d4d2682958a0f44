// Stand-in for the GeneXus .NET runtime: the base of a reorganization, the runner of its blocks, and its messages.
using System;
using System.Collections.Generic;
using System.Reflection;
using GeneXus.Application;
namespace GeneXus.Reorg
{
   public abstract class GXReorganization
   {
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

      protected bool IsResumeMode( )
      {
         return false ;
      }

      protected bool MustRunCheck( )
      {
         return true ;
      }

      protected bool PrintOnlyRecordCount( )
      {
         return false ;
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
         try
         {
            foreach ( KeyValuePair<int, (String method, Object[] parms)> block in blocks )
            {
               Console.WriteLine(Messages[block.Key]) ;
               reorg.GetType().GetMethod(block.Value.method).Invoke(reorg, BindingFlags.DoNotWrapExceptions, null, block.Value.parms, null) ;
            }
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
