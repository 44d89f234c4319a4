/*
 * Turns an encrypted license key string into a LicenseKey holding customer details and the
 * licenses the key grants. decodeLicenseNoThrow drops a six-character prefix, decrypts the rest
 * with StringProtector and passes the plain text to decodeLicenseKey. decodeLicenseKey splits the
 * text on "%", checks the version part and, for V2 keys, verifies a MurMurHash3 signature before
 * anything else is decoded. It then decodes each rule part through decodeLicenseRule and sorts the
 * results by type into a Licenses object via addRuleStatementToRuleLists. Failures are raised as
 * exceptions and become an Error result only at decodeLicenseNoThrow.
 */
using LicenseRules;
using Morph.CSContracts.Util;
using Morph.DataServices;
using Morph.Engine.Licensing.Types;
using Morph.FSContracts;
using Ply;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace Morph.Engine.Licensing.LicenseKey
{
    internal static partial class KeyDecoder
    {
        /// <summary>
        /// Returns the passphrase used to decrypt keys; DebuggerNonUserCode tells the debugger to
        /// treat it as non-user code. decodeLicenseNoThrow writes the same literal inline, so the
        /// two must be changed together.
        /// </summary>
        [DebuggerNonUserCode]
        static internal string licenseKeyPassphrase()
        {
            return "<license-key-passphrase>";
        }

        /// <summary>
        /// The rule text is split on its own separator character, and part 0 must parse as an
        /// integer license type. The whole parts array, including that type at index 0, goes to the
        /// matching rule's create method. A non-numeric type makes Convert.ToInt32 throw, which
        /// reaches decodeLicenseNoThrow.
        /// </summary>
        static internal Microsoft.FSharp.Core.FSharpOption<LicenseRules.LicenseRule> decodeLicenseRule(string rule)
        {
            string[] parts = rule.Split(new string[]{ "ℝ" }, StringSplitOptions.None);

            //Tells us what the license type for the key is
            LicenseType licenseType = (LicenseType)Convert.ToInt32(parts[0]);

            // Casting an int to the enum never fails, so an unlisted number falls through to the
            // default case rather than throwing.
            switch (licenseType)
            {
                //***********
                // DESKTOP 
                //***********
                case LicenseType.MorpheusPlusLicense1_0:
                    return Microsoft.FSharp.Core.FSharpOption<LicenseRules.LicenseRule>.Some(PlusRule.create(parts));
                case LicenseType.MorpheusProfessionalLicense1_0:
                    return Microsoft.FSharp.Core.FSharpOption<LicenseRules.LicenseRule>.Some(ProfessionalRule.create(parts));

                //*************
                // SERVERCORE
                //*************
                case LicenseType.MorphLicenseServerEnterprise_1_v_0:
                    return Microsoft.FSharp.Core.FSharpOption<LicenseRules.LicenseRule>.Some(ServerEnterpriseRule.create(parts));
                case LicenseType.MorphLicenseServerForTeams_1_v_0:
                    // ServerForTeamsRule.create takes no arguments and returns a function, which
                    // is then invoked with the parts; ServerBasicRule below works the same way.
                    return Microsoft.FSharp.Core.FSharpOption<LicenseRules.LicenseRule>.Some(ServerForTeamsRule.create().Invoke(parts));
                case LicenseType.MorphDynamicKey_1_v_0:
                    return Microsoft.FSharp.Core.FSharpOption<LicenseRules.LicenseRule>.Some(DynamicLicenseRule.create(parts));
                case LicenseType.CommandLineWorkerUnlimited_1_v_0:
                    return Microsoft.FSharp.Core.FSharpOption<LicenseRules.LicenseRule>.Some(CommandLineWorkerRule.create(parts));
                case LicenseType.AdvancedSpaceLicense_1_v_0:
                    return Microsoft.FSharp.Core.FSharpOption<LicenseRules.LicenseRule>.Some(AdvancedSpacesRule.create(parts));
                case LicenseType.MorphLicenseServerBasic_1_v_0:
                    return Microsoft.FSharp.Core.FSharpOption<LicenseRules.LicenseRule>.Some(ServerBasicRule.create().Invoke(parts));
                default:
                    // F# represents None as null, so unknown license types become None and are
                    // dropped later by addRuleStatementToRuleLists.
                    return null;
            };
        }

        /// <summary>
        /// Groups the rules by Signature and reports a conflict when more than one distinct
        /// signature exists. For example, signatures A, A, B give two groups and return true. An
        /// empty array gives zero groups and returns false.
        /// </summary>
        static internal bool areAnyDesktopLicensesInvalidDueToMultipleEmails(DesktopRule[] erules)
        {
            //GroupBy rule signature
            var groupedRulesBySig = erules.GroupBy(r => r.Signature).ToArray();

            bool multiUsed =  groupedRulesBySig.Length>1;

            return multiUsed;
        }

        static internal bool areAnyDesktopLicensesInvalidDueToMultipleEmails(Licenses licenses)
        {
            // True when a Plus or Professional rule has an empty email hash; any other DesktopRule
            // subtype is handed to Helper.systemfail.
            Func<DesktopRule, bool> rstring = E => {
                if (E is PlusRule rplus)
                    return rplus.accountHashes.emailHash == String.Empty;
                else if (E is ProfessionalRule rpro)
                    return rpro.accountHashes.emailHash == string.Empty;

                return Helper.systemfail<bool>("Invalid Rule Type");
            };

            DesktopRule[] desktopRules = licenses.desktopLicenses;
            // With no desktop licenses there is nothing to invalidate.
            if (desktopRules.Length == 0)
                return false;

            bool areAny = Array.Exists(desktopRules, r=> rstring(r));
            if (areAny)
                return true;

            // All email hashes are present, so only mismatched signatures can still make the set
            // invalid.
            return areAnyDesktopLicensesInvalidDueToMultipleEmails(desktopRules);
        }

        /// <summary>
        /// Copies the inclusive range start..end, clamped to the array bounds. For example, with 8
        /// parts, start 5 and end 6 give first 5, last 6 and count 2. If end is before start, count
        /// is 0 and an empty Licenses is returned.
        /// </summary>
        static internal Licenses createLicensesFromDecodedLicenseRules(string[] parts, int start, int end)
        {
            int first = start >= 0 ? start : 0;
            int last = end < parts.Length ? end : parts.Length - 1;
            int count = Math.Max(last - first + 1, 0);

            string[] ruleStrings = new string[count];
            for (int index = 0; index < count; ++index)
                ruleStrings[index] = parts[first + index];

            // Any rule that fails to parse throws here and aborts the whole key; unknown types
            // come back as null and are skipped.
            Microsoft.FSharp.Core.FSharpOption<LicenseRules.LicenseRule>[] ruleStatementOptions = ruleStrings.Select(decodeLicenseRule).ToArray();

            List<DesktopRule> desktopRules = new List<DesktopRule>();
            List<CommandLineWorkerRule> commandLineWorkerRules = new List<CommandLineWorkerRule>();
            List<ServerLicenseRule> serverLicenseRules = new List<ServerLicenseRule>();
            List<DynamicLicenseRule> dynamicLicenseRules = new List<DynamicLicenseRule>();
            List<AdvancedSpacesRule> advancedSpacesRules = new List<AdvancedSpacesRule>();

            // Each list keeps the order in which the rules appear in the key.
            foreach (var ruleStatementOption in ruleStatementOptions)
                addRuleStatementToRuleLists(desktopRules, commandLineWorkerRules, serverLicenseRules, dynamicLicenseRules, advancedSpacesRules, ruleStatementOption);

            return new Licenses(desktopRules.ToArray(), commandLineWorkerRules.ToArray(), serverLicenseRules.ToArray(), dynamicLicenseRules.ToArray(), advancedSpacesRules.ToArray());
        }

        /// <summary>
        /// Rejoins every part except the last with "%", adds a trailing "%", hashes the UTF-16
        /// bytes and compares the result ordinally with the last part. For example, parts
        /// V2,a,b,c,d,r1,SIG hash the text "V2%a%b%c%d%r1%" and compare it with SIG. A mismatch
        /// throws.
        /// </summary>
        static internal void assertSignatureValidatedParts(string[] parts)
        {
            MurMurHash3 murMurHash3 = new MurMurHash3();
            string data = string.Join("%", parts, 0, parts.Length - 1) +"%"; //join all parts but the signature, re-append % to normalize
            string hashString = murMurHash3.ComputeHash(Encoding.Unicode.GetBytes(data));
            if (!string.Equals(hashString, parts[parts.Length - 1]))
                throw new System.Exception("Decoding Error. Please contact Contoso Ltd. regarding your Morph Product License key and report this as Reference Code 1922");
        }

        /// <summary>
        /// Routes the rule by runtime type in a fixed order: desktop, command-line worker, server,
        /// dynamic, then advanced spaces. The first match wins. A None option, or a rule of none of
        /// these types, adds nothing.
        /// </summary>
        static internal void addRuleStatementToRuleLists(List<DesktopRule> desktopRules, List<CommandLineWorkerRule> commandLineWorkerRules, List<ServerLicenseRule> serverLicenseRules, List<DynamicLicenseRule> dynamicLicenseRules, List<AdvancedSpacesRule> advancedSpacesRules, Microsoft.FSharp.Core.FSharpOption<LicenseRules.LicenseRule> ruleStatementOption)
        {
            if (ruleStatementOption == null)
                return;

            LicenseRules.LicenseRule vLicenseRule = ruleStatementOption.Value;
            DesktopRule vDesktopRule = vLicenseRule as DesktopRule;
            if (vDesktopRule != null)
            {
                DesktopRule ruleStatement = vDesktopRule;
                desktopRules.Add(ruleStatement);
                return;             
            }

            CommandLineWorkerRule commandLineWorkerRule = vLicenseRule as CommandLineWorkerRule;
            if (commandLineWorkerRule != null)
            {
                CommandLineWorkerRule ruleStatement = commandLineWorkerRule;
                commandLineWorkerRules.Add(ruleStatement);
                return;              
            }
         
            ServerLicenseRule serverLicenseRule = vLicenseRule as LicenseRules.ServerLicenseRule;
            if (serverLicenseRule != null)
            {
                ServerLicenseRule ruleStatement = serverLicenseRule;
                serverLicenseRules.Add(ruleStatement);
                return;      
            }

            DynamicLicenseRule dynamicLicenseRule = vLicenseRule as DynamicLicenseRule;
            if (dynamicLicenseRule != null)
            {
                DynamicLicenseRule ruleStatement = dynamicLicenseRule;
                dynamicLicenseRules.Add(ruleStatement);
                return;            
            }

            AdvancedSpacesRule advancedSpacesRule = vLicenseRule as AdvancedSpacesRule;
            if (advancedSpacesRule != null)
            {
                AdvancedSpacesRule ruleStatement = advancedSpacesRule;
                advancedSpacesRules.Add(ruleStatement);
                return;   
            }         
        }

        static internal LicenseKey decodeLicenseKey(string licenseKeyString)
        {
            // Empty segments are removed. The layout is: 0 is the version, 1 to 3 are customer
            // fields, 4 is the trial marker, rules run from 5 onward, and for V2 the last part is
            // the signature.
            string[] licenseKeyParts = licenseKeyString.Split(new string[] { "%" }, StringSplitOptions.RemoveEmptyEntries);

            // Fewer than five parts cannot hold the header, so the key is rejected before any
            // index is read.
            if (licenseKeyParts.Length < 5)
                throw new System.Exception("Decoding Error. Please contact Contoso Ltd. regarding your Morph Product License key and report this as Reference Code 1922");
          
            string versionPart = licenseKeyParts[0];
            
            //
            // Let's check if the License is the latest V2 licence type
            //
            if(string.Equals(versionPart,"V2")) //license is a Normal MultiLicense V2 Key
            {
                // The signature is verified before any rule is decoded, so a tampered V2 key
                // throws without building licenses.
                assertSignatureValidatedParts(licenseKeyParts);
            }

            Licenses keyLicenses;

            if (string.Equals(versionPart, "V1"))
            {         
                // V1 keys have no signature, so the rules run to the final part.
                int startKeyIndex = 5;
                int endKeyIndex = licenseKeyParts.Length - 1;
                keyLicenses = createLicensesFromDecodedLicenseRules(licenseKeyParts, startKeyIndex, endKeyIndex);
            }
            else if (string.Equals(versionPart, "V2"))
            {
                int startKeyIndex = 5;
                // The final part is the signature and is excluded. For example, 8 parts give rules
                // at indices 5 and 6, with the signature at 7.
                int endKeyIndex = licenseKeyParts.Length - 1 - 1;
                keyLicenses = createLicensesFromDecodedLicenseRules(licenseKeyParts, startKeyIndex, endKeyIndex);
            }
            else
            {
                // Any version other than V1 or V2 is rejected with a different reference code.
                throw new System.Exception("Decoding Error. Please contact Contoso Ltd. regarding your Morph Product License key and report this as Reference Code 1926");
            }

            // Customer fields come from parts 1 to 3, plus the desktop-license validity flag
            // computed from the decoded licenses.
            CustomerInfo customer = new CustomerInfo(licenseKeyParts[1], licenseKeyParts[2], licenseKeyParts[3], areAnyDesktopLicensesInvalidDueToMultipleEmails(keyLicenses));

            // The key counts as a trial only when part 4 is exactly "V1".
            bool isTrial = string.Equals(licenseKeyParts[4],"V1");

            return new LicenseKey(customer, keyLicenses, isTrial);
        }

        static internal Microsoft.FSharp.Core.FSharpResult<LicenseKey,System.Exception> decodeLicenseNoThrow(string licenseKeyWithType)
        {
            try
            {
                // A key must be longer than the six-character prefix to hold anything; a key of
                // exactly six characters passes here but decrypts an empty string.
                if (licenseKeyWithType.Length < 6)
                    throw new System.Exception("Decoding Error. Please contact Contoso Ltd. regarding your Morph Product License key and report this as Reference Code 1922");
                //Remember license keys can contains a prefix.. we don't need it to decode
                string encodedKey = licenseKeyWithType.Substring(6);
                string decodedKey = StringProtector.Decrypt(encodedKey, "<license-key-passphrase>");
                
                return Microsoft.FSharp.Core.FSharpResult<LicenseKey,System.Exception>.NewOk(decodeLicenseKey(decodedKey));
            }
            catch(System.Exception e)
            {                
                // Every exception from decryption or decoding is returned as an Error value
                // instead of propagating to the caller.
                return Microsoft.FSharp.Core.FSharpResult<LicenseKey, System.Exception>.NewError((e is System.Runtime.CompilerServices.RuntimeWrappedException r)?(System.Exception)r.WrappedException :e  );                
            }
        }
    }
}
