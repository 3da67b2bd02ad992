using Mirror;
using Mirror.RemoteCalls;

public static class Zorrrt
{
   /// <summary>
   /// Helper function to write a null-able ITelvivanCharacter.
   /// </summary>
   public static void WriteITelvivanCharacter(this NetworkWriter writer, ITelvivanCharacter value)
   {
      // A presence flag comes first, so null can be written without an identity.
      writer.WriteBool(value != null);

      if (value != null)
         writer.WriteNetworkIdentity(value.Identity);
   }

   /// <summary>
   /// Helper function to read a null-able ITelvivanCharacter.
   /// </summary>
   public static ITelvivanCharacter ReadITelvivanCharacter(this NetworkReader reader)
   {
      if (reader.ReadBool())
      {
         NetworkIdentity identity = reader.ReadNetworkIdentity();

         // Returns null if the identity cannot be resolved on this side or has no ITelvivanCharacter
         // component.
         if (identity != null)
            return identity.GetComponent<ITelvivanCharacter>();
      }

      return null;
   }
}
