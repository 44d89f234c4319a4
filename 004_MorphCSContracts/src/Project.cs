using Morph.CSContracts.Util;
using System.Net.Mail;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Documentation;

namespace Morph.CSContracts
{
}
