/*
 * Declares a factory that builds a journal events repository from the journal database settings
 * and configuration.
 */
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Interfaces;

public interface IJournallerRepositoryFactory
{
    IJournallerEventsRepository CreateEventsRepository(JournalDbSettings settings, JournalDbConfiguration configuration);
}
