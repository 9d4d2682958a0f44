// Stand-in for GeneXus's reorganization host: runs the reorganization and tells how it ended.
using System;
using GeneXus.Reorg;
using Jalnora.Security.API;
namespace Reor
{
   public class Program
   {
      public static int Main( String[] args )
      {
         GXReorganization.Options = args ;
         reorg reorganization = new reorg() ;
         try
         {
            reorganization.execute() ;
            reorganization.UtilsCleanup() ;
         }
         catch ( Exception e )
         {
            Console.WriteLine(e.Message) ;
            return 1 ;
         }
         if ( reorganization.CheckError != null )
         {
            Console.WriteLine(reorganization.CheckError) ;
            return 1 ;
         }
         Console.WriteLine("Reorganization completed") ;
         return 0 ;
      }

   }

}
