// Stand-in for the GeneXus .NET runtime: the context that holds the data stores of a program.
using System;
using System.Collections.Generic;
using GeneXus.Data;
namespace GeneXus.Application
{
   public interface IGxContext
   {
      IGxDataStore GetDataStore( String id ) ;

      void SetDefaultTheme( String theme ) ;

   }

   public class GxContext : IGxContext
   {
      public Dictionary<String, IGxDataStore> DataStores = new Dictionary<String, IGxDataStore>() ;
      public String Theme ;
      public IGxDataStore GetDataStore( String id )
      {
         return DataStores[id] ;
      }

      public void SetDefaultTheme( String theme )
      {
         Theme = theme ;
      }

   }

}
