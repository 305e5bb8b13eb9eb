/*
 * Exposes one public string constant for other code to reference.
 */
namespace IBM.Data.Tools.Model
{
  public class DdlOutputSettings
  {
    /// <summary>
    /// Callers embed const values at compile time, so changes need their recompilation.
    /// </summary>
    public const string DdlOutputFolder = "DDLOUTPUT";
  }
}
