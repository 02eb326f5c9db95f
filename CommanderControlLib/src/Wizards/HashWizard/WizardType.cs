/*
 * Enumerates the two hash wizard kinds, NIST and Wetstone, for selecting between them.
 */
namespace CommanderControlLib.Wizards.HashWizard
{
  public enum WizardType
  {
    NIST, Wetstone
  }
}
