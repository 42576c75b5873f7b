/*
 * Scenario preview view model that declares no members of its own.
 */
using RalvaNix.Core;

namespace RalvaNix.UI
{
  public class ScenarioPreviewViewModel : BaseViewModel
  {
  }
}
