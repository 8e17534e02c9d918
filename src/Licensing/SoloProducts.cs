/*
 * Maps product enum values to display names, numeric ids, suite membership and license level. Name
 * and ProductId cover the same twelve products and throw NotImplementedException for any other
 * value. SuiteProductOf groups products into the Quick and Building suites, SuiteProductId gives
 * each suite's id, and LevelOf reads a license option to pick a ProductLevel.
 */
using System;
using System.Collections.Generic;
using IXRARIX.Link;

namespace IXRARIX.Licensing
{
   internal static class SoloProducts
   {
      internal static string Name(IXRARIXProduct product)
      {
         switch (product)
         {
            case IXRARIXProduct.QCW:  return "QuickConcreteWall";
            case IXRARIXProduct.QF:   return "QuickFooting";
            case IXRARIXProduct.QM:   return "QuickMasonry";
            case IXRARIXProduct.QRW:  return "QuickRWall";
            case IXRARIXProduct.SB:   return "ShapeBuilder";
            case IXRARIXProduct.VA:   return "VisualAnalysis";
            case IXRARIXProduct.VX:   return "VAConnect";
            case IXRARIXProduct.VF:   return "VisualFoundation";
            case IXRARIXProduct.VP:   return "VisualPlate";
            case IXRARIXProduct.VS:   return "VisualShearWall";
            case IXRARIXProduct.CB:   return "ConcreteBending";
            case IXRARIXProduct.CS:   return "ConcreteSection";
            default:  throw new NotImplementedException("Unknown product");
         }
      }

      internal static SoloSuiteProduct SuiteProductOf(IXRARIXProduct product)
      {
         // Four products belong to Quick and four to Building. VP, VS, CB, CS and any other value
         // get None, which SuiteProductId rejects.
         switch (product)
         {
            case IXRARIXProduct.QRW:
            case IXRARIXProduct.QM:
            case IXRARIXProduct.QF:
            case IXRARIXProduct.QCW:
               return SoloSuiteProduct.Quick;
            case IXRARIXProduct.VA:
            case IXRARIXProduct.VF:
            case IXRARIXProduct.SB:
            case IXRARIXProduct.VX:
               return SoloSuiteProduct.Building;
            default:
               return SoloSuiteProduct.None;
         }
      }

      /// <summary>
      /// Each listed product maps to a fixed numeric id, and an unlisted value throws.
      /// </summary>
      internal static int ProductId(IXRARIXProduct product)
      {
         switch (product)
         {
            case IXRARIXProduct.QCW: return 232096;
            case IXRARIXProduct.QF:  return 232048;
            case IXRARIXProduct.QM:  return 232144;
            case IXRARIXProduct.QRW:  return 229072;
            case IXRARIXProduct.SB:  return 229048;
            case IXRARIXProduct.VA:  return 234424;
            case IXRARIXProduct.VX:  return 236392;
            case IXRARIXProduct.VF:  return 231784;
            case IXRARIXProduct.VP:  return 231808;
            case IXRARIXProduct.VS:  return 231832;
            case IXRARIXProduct.CB:  return 393760;
            case IXRARIXProduct.CS:  return 393832;
            default:  throw new NotImplementedException("Unknown product id");
         }
      }

      internal static ProductLevel LevelOf(IXRARIXProduct product, com.softwarekey.Client.Licensing.LicenseProductOption option)
      {
         // Only VA has levels; every other product is AnalysisOnly, whatever the option says.
         if (IXRARIXProduct.VA == product)
         {
            // A null option name counts as empty. Name keywords win over ids and are tested in
            // order, so "Advanced 2D" is Advanced, "2D Design" is TwoDDesign rather than
            // FullDesign, and "Analysis Only" is AnalysisOnly.
            string optionName = option.OptionName?.ToLower() ?? "";
            if (optionName.Contains("advance"))  return ProductLevel.Advanced;
            if (optionName.Contains("2d"))       return ProductLevel.TwoDDesign;
            if (optionName.Contains("design"))   return ProductLevel.FullDesign;
            if (optionName.Contains("simple"))   return ProductLevel.AnalysisOnly;
            if (optionName.Contains("only"))     return ProductLevel.AnalysisOnly;

            // The option ids are checked only when the name contains none of the keywords. An id
            // from this list with a name such as "Full Design" therefore still yields FullDesign.
            List<int> advancedOptionIds = new List<int>()
            {
               26745, 26748, 26746, 26747, 26749, 26751, 26750, 26752, 26759,
               29464, 29465, 29466, 29467, 30745,
               31588, 31590, 32430, 32431, 32432
            };
            if (advancedOptionIds.Contains(option.ProdOptionID))
            {
               return ProductLevel.Advanced;
            }

            List<int> otherAdvancedOptionIds = new List<int>()
            {
               17331, 17333, 17385, 17430, 19983, 19987, 21232, 21233,
               25298, 25301, 29135, 29445, 29762, 32306, 33034, 33032
            };
            if (otherAdvancedOptionIds.Contains(option.ProdOptionID))
            {
               return ProductLevel.Advanced;
            }

            List<int> fullDesignOptionIds = new List<int>()
            {
               17429, 17380, 17406, 17429, 20098, 20100, 21231,
               25295, 25300, 29446, 29447, 32409, 32433, 33033, 33031
            };
            if (fullDesignOptionIds.Contains(option.ProdOptionID))
            {
               return ProductLevel.FullDesign;
            }

            List<int> twoDDesignOptionIds = new List<int>()
            {
               33025, 33026, 33028, 33021, 33021, 33030
            };
            // An id found in none of the lists falls through to AnalysisOnly, the same result as a
            // name containing "simple" or "only".
            if (twoDDesignOptionIds.Contains(option.ProdOptionID))
            {
               return ProductLevel.TwoDDesign;
            }
         }

         return ProductLevel.AnalysisOnly;
      }

      /// <summary>
      /// Only Total, Building and Quick have ids; None and any other value throw
      /// NotImplementedException.
      /// </summary>
      internal static int SuiteProductId(SoloSuiteProduct suite)
      {
         switch (suite)
         {
            case SoloSuiteProduct.Total:     return 368056;
            case SoloSuiteProduct.Building:  return 368032;
            case SoloSuiteProduct.Quick:     return 367072;
            case SoloSuiteProduct.None:
            default:
               throw new NotImplementedException("Unknown suite");
         }
      }
   }
}
