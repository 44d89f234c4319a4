/*
 * Both services turn configured storage locations into items and pointers that a space-management
 * UI can show. Each public method checks its cancellation token, then hands the service instance
 * and the token to a query object from LocationDriveQueries and runs it as a Task through
 * TplPrimitives.runAsTask. The shared base class holds the drive mapping manager. Its mapLocation
 * method turns a public folder, local drive or mapped network drive location into a
 * ManageableLocationItem, with an availability that comes from whether the matching drive or
 * mapping state is found. Its filterByAvail method keeps every item whose availability is not
 * Missing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Ply;
using App.Connectors;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Spaces;
using Morph.Server.FSLogic.Models.DriveMapping;
namespace Morph.Server.FSLogic.Spaces
{
    
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class SpaceLocationsService : LocationsServiceBase, ISpaceLocationsService
    {        
        /// <summary>
        /// Kept on the instance because the space query objects receive the whole service rather
        /// than separate arguments.
        /// </summary>
        internal IServerSpace serverSpace;
        
        internal IDriveMappingManager driveMappingManager;

        public SpaceLocationsService(IServerSpace serverSpace, IDriveMappingManager driveMappingManager)
        {
            this.serverSpace = serverSpace;
            this.driveMappingManager = driveMappingManager;
            // The derived field hides the base field of the same name, so both are assigned; code
            // that holds the object as a LocationsServiceBase sees only the base field.
            base.driveMappingManager = driveMappingManager;
        }
        
        internal Task<IEnumerable<LocationBase>> GetPossibleSpaceLocationsAsync(global::System.Threading.CancellationToken ct)
        {
            // The query is not preceded by a cancellation check, unlike the public methods; the
            // token is only handed to the query object.
            return TplPrimitives.runAsTask<IEnumerable<LocationBase>>(new LocationDriveQueries.PossibleSpaceLocationsTask(this, ct));
        }
        
        /// For managing a space - providing the object models for the folder listing screen to use to build its open, local and space resources UI
        /// Gets a object item for each space location item that contained in the current enviornment which the UI can use to build a UI        
        public Task<List<ManageableLocationItem>> GetSpaceLocationItemsAsync(global::System.Threading.CancellationToken ct)
        {
            (ct).ThrowIfCancellationRequested();
            // Checking before starting means an already-cancelled token throws from this call
            // itself instead of producing a task.
            return TplPrimitives.runAsTask<List<ManageableLocationItem>>(new LocationDriveQueries.SpaceLocationItemsTask(this, ct));
        }
        
        /// For managing a space - providing the object pointers to the currently active resource in a space
        public Task<List<LocationPointer>> GetSpaceActiveLocationsAsync(global::System.Threading.CancellationToken ct)
        {
            (ct).ThrowIfCancellationRequested();
            return TplPrimitives.runAsTask<List<LocationPointer>>(new LocationDriveQueries.SpaceActiveLocationsTask(this, ct));
        }
    }
        
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class ComputerLocationsService : LocationsServiceBase, IComputerLocationsService
    {        
        internal IDriveMappingManager driveMappingManager;

        public ComputerLocationsService(IDriveMappingManager driveMappingManager)
        {
            this.driveMappingManager = driveMappingManager;
            // Same double assignment as the space service, needed for the same reason of field
            // hiding.
            base.driveMappingManager = driveMappingManager;
        }
        
        /// For managing a space - providing the object pointers to the active location pointers added to the server
        public Task<List<LocationPointer>> GetComputerActiveLocationsAsync(global::System.Threading.CancellationToken ct)
        {
            (ct).ThrowIfCancellationRequested();
            // Runs the computer-level query with this service as the context that gives it the
            // drive mapping manager.
            return TplPrimitives.runAsTask<List<LocationPointer>>(new LocationDriveQueries.ComputerActiveLocationsTask(this, ct));
        }
    }
    
    [Serializable]
    [global::Microsoft.FSharp.Core.AbstractClassAttribute()]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public abstract class LocationsServiceBase
    {
        internal IDriveMappingManager driveMappingManager;

        /// <summary>
        /// Predicate for filtering items: only Missing is rejected, so Availabile and
        /// NotApplicable, which public folders get, both pass.
        /// </summary>
        internal bool filterByAvail(LocationAvailability locationAvailability)
        {
            switch (locationAvailability.Tag)
            {
                case LocationAvailability.Tags.Missing:
                    {
                        return false;
                    }
                
                default:
                    {
                        return true;
                    }
                
            }
        }
        
        /// <summary>
        /// Subtype test order matters only for readability, since the three location kinds are
        /// distinct; isEnabled and the location Id are copied into the item unchanged.
        /// </summary>
        internal ManageableLocationItem mapLocation(LocalDriveInfo[] localDrives, bool isEnabled, LocationBase location)
        {
            if (location is LocationPublicFolder lopf)
            {
                Location itemLocation = Location.NewPublicFolder(lopf);
                // Public folders need no drive lookup, so they never count as Missing and always
                // pass filterByAvail.
                LocationAvailability locationAvailability = Morph.Server.FSLogic.Models.Spaces.LocationAvailability.NotApplicable;
                return new ManageableLocationItem(itemLocation, locationAvailability, isEnabled, lopf.Id);
            }
            else if (location is LocationLocalDrive loldr)
            {
                // An F# option is null when it is None, so a null result means no entry in
                // localDrives matched this location.
                FSharpOption<LocalDriveInfo> driveInfo = LocationDriveQueries.FindLocalDrive(loldr, localDrives);
                string locationId = loldr.Id;
                Location itemLocation = Location.NewLocalDrive(loldr, driveInfo);
                LocationAvailability lpa;
                // For example, a location whose drive is absent from localDrives gets a null
                // option here and is marked Missing.
                if (driveInfo != null)
                {
                    lpa = Morph.Server.FSLogic.Models.Spaces.LocationAvailability.Availabile;
                }
                else
                {
                    lpa = Morph.Server.FSLogic.Models.Spaces.LocationAvailability.Missing;
                }
                
                return new ManageableLocationItem(itemLocation, lpa, isEnabled, locationId);
            }
            else if (location is LocationMappedDrive lomapdr)
            {
                // Receives this service so that the lookup can reach the drive mapping state
                // through it.
                FSharpOption<NetworkDriveState> netDriveMappedState = LocationDriveQueries.FindNetworkDriveState(this, lomapdr);
                string locationId = lomapdr.Id;
                Location itemLocation = Location.NewNetworkDrive(lomapdr, netDriveMappedState);
                LocationAvailability lpa;
                // A null option means no mapping state exists for this drive, which is treated the
                // same as an unmapped drive.
                if (netDriveMappedState == null)
                {
                    lpa = Morph.Server.FSLogic.Models.Spaces.LocationAvailability.Missing;
                }
                else
                {
                    switch (netDriveMappedState.Value.Tag)
                    {
                        case NetworkDriveState.Tags.Mapped:
                        // A drive counts as Availabile whether this server mapped it or it was
                        // mapped outside this code; any other tag falls through to Missing.
                        case NetworkDriveState.Tags.MappedExternally:
                            {
                                lpa = Morph.Server.FSLogic.Models.Spaces.LocationAvailability.Availabile;
                                break;
                            }
                        
                        default:
                            {
                                lpa = Morph.Server.FSLogic.Models.Spaces.LocationAvailability.Missing;
                                break;
                            }
                        
                    }
                }
                
                return new ManageableLocationItem(itemLocation, lpa, isEnabled, locationId);
            }
            else
            {
                // Any LocationBase subtype other than the three handled above is rejected, so
                // adding a new location kind needs a branch here.
                throw new NotSupportedException();
            }
            
        }
        
        internal Task<IEnumerable<LocationBase>> GetPossibleComputerLocationsAsync(global::System.Threading.CancellationToken ct)
        {
            // Defined on the base class so that both the space and the computer services can list
            // candidate computer locations.
            return TplPrimitives.runAsTask<IEnumerable<LocationBase>>(new LocationDriveQueries.PossibleComputerLocationsTask(this, ct));
        }
    }
}
