namespace Codabix
{
   /// <summary>
   /// The volume limit a plugin license grants (for example the number of channels).
   /// </summary>
   public static class DisplayLimit
   {
      /// <summary>
      /// Name of the license option holding the limit (no value = unlimited).
      /// </summary>
      public const string LicenseOption = "limit";
   }
}
