/*
 * Holds a row and column position, rendered as "[row,col]".
 */
namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
  public class Cell
  {
    public int Row { get; set; }

    public int Col { get; set; }

    public override string ToString()
    {
      return $"[{Row},{Col}]";
    }
  }
}
