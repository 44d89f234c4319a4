using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Model.Dashboards.Spaces;
using Morph.Server.FSLogic.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace Morph.Server.BusinessLogic.Services;

/// <summary>
/// The spaces dashboard.
/// </summary>
public interface ISpacesDashboardService
{
    SpacesDashboard GetDashboard();
}
