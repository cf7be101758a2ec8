/*
 * Wraps a PlanDetailsModel list, which stays null until assigned.
 */
using System.Collections.Generic;

namespace Client.LibBO.Transactional
{
    public class DetailedMethodForIxnevex
    {
        public List<PlanDetailsModel> MethodsForIxnevex { get; set; }
    }
}
