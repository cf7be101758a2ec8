namespace Client.LibBO.Transactional;

/// <summary>
/// One step of a fee or commission plan, as a row of the plan-details grid; the rows are read from
/// JSON and no code reads a member of them.
/// </summary>
public class PlanDetailsModel
{
}
