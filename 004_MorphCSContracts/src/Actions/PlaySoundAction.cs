/*
 * Holds the settings of an action that plays either a system sound, chosen from SystemSoundType,
 * or a sound file given by a TypifiedPath. CustomSound selects the branch, and only that branch is
 * validated, searched for parameter and column names, saved, read and documented. Cloning still
 * copies both the file path and the system sound, so switching the flag keeps the other choice on
 * the copy.
 */
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.CSContracts.DataConnectors;

namespace Morph.CSContracts.Actions;

[DisplayName("Play sound")]
[HelpTopic("play")]
[MiniHelp("Play a system sound or a .wav file.")]
[ActionCategory("Workflow", "Internal")]
[ActionCapability(ActionCapability.PlaySound)]
public class PlaySoundAction : ActionBase {
    /// <summary>
    /// Used only while CustomSound is true. Its parameter and column references are collected only
    /// then.
    /// </summary>
    private TypifiedPath _filePath = new TypifiedPath();

    /// <summary>
    /// Public fields rather than properties. CustomSound picks between FilePath and SystemSound.
    /// </summary>
    public bool CustomSound;
    public SystemSoundType SystemSound;

    public PlaySoundAction() : base(1, 1) {
        IsEdited = true;
    }

    public TypifiedPath FilePath {
        get { return _filePath; }
        set { _filePath = value; }
    }

    protected override void ValidatePropertiesOverride(ErrorCollection res) {
        // Only the file path has validation. A system sound choice never adds errors.
        if (CustomSound) {
            FilePath.ValidateProperties(res,
                                        nameof(AM.UI.PropertyName_File),
                                        true,
                                        Project, Module.Parameters, FirstInput,
                                        true);
        }
    }

    public override string Description {
        get {
            if (ArePropertiesValid) {
                return AM.UI.OP_PlayTheSound;
            }
            return null;
        }
    }

    public override void CollectParameterNames() {
        if (CustomSound) FilePath.CollectParameterNames(RefParameterNames);
    }

    public override void CollectColumnNames() {
        if (CustomSound) FilePath.CollectColumnNames(RefColumnNames);
    }

    public override void ReadOverride(XElement data) {
        // A missing attribute means false, so the system sound is used, defaulting to Beep. Only
        // the chosen branch is read, and the other keeps its current value.
        CustomSound = data.GetXAttributeBoolValue(Globals.AttrNameCustomSound, false);
        if (CustomSound) {
            FilePath.Read(data.Element(Globals.XmlNameFilePath));
        } else {
            SystemSound = data.GetXAttributeEnumValue<SystemSoundType>(Globals.AttrNameSystemSound, SystemSoundType.Beep);
        }
    }

    public override XElement Save(string name) {
        XElement res = base.Save(name);
        // The flag is always written, followed by only the branch it selects, which matches
        // ReadOverride.
        res.Add(XmlUtil.CreateAttribute(Globals.AttrNameCustomSound, CustomSound));
        if (CustomSound) {
            res.Add(FilePath.Save(Globals.XmlNameFilePath));
        } else {
            res.Add(XmlUtil.CreateAttribute(Globals.AttrNameSystemSound, SystemSound));
        }
        return res;
    }

    public override ActionBase Clone() {
        PlaySoundAction res = base.Clone<PlaySoundAction>();
        // Both branches are copied whatever CustomSound is, with FilePath going through its own
        // Clone.
        res.FilePath = FilePath.Clone();
        res.CustomSound = CustomSound;
        res.SystemSound = SystemSound;
        return res;
    }

    public override void GenerateDocumentation(Documentation.Step step,
                                               Documentation.Appendices appendices,
                                               DataConnectorCollection sharedDataConnectors) {
        if (CustomSound) {
            // An unset path is shown as PlaceholderFilePath. The system sound's enum description
            // is placed in double quotes.
            step.Description.AddText(AM.UI.OP_Play +
                                     FilePath.ToString(false, AM.UI.PlaceholderFilePath) +
                                     AM.UI.OP_OrDot);
        } else {
            step.Description.AddText(AM.UI.OP_PlaySystemSound +
                                     StringUtil.InDoubleQuotes(EnumUtil.GetEnumDescription(SystemSound)) +
                                     AM.UI.OP_OrDot);
        }
    }
}
