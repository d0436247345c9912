/*
 * Unit tests for the data-contract types. The first test covers key normalization against an
 * environment table. The second covers the helpers that convert between AttackSurfaceCategory and
 * the Category string, including how ToString joins them. The third covers identity, where Equals
 * and GetHashCode of Check, Target and AttackSurface look only at their key members.
 */
using System.Collections;
using Microsoft.OBNORA.DataContract;
using Xunit;

namespace Security.Tests
{
    public class ContractTests
    {
        [Fact]
        public void NormalizeKeyReplacesLongestValueFirstInCheckKeysOnly()
        {
            // The first key differs in case from the UserProfile value, so the prefix match is
            // expected to ignore case; the longer UserProfile match wins over SystemDrive, and the
            // matched part becomes the entry's name in brackets.
            RED red = new RED();
            red.Items.Add(new Check { Key = @"c:\users\ME\app\a.dll" });
            red.Items.Add(new Check { Key = @"C:\Windows\b.dll" });
            red.Items.Add(new AttackSurface { Key = @"C:\Users\me\c.exe" });
            Hashtable environment = new Hashtable { { "SystemDrive", "C:" }, { "UserProfile", @"C:\Users\me" }, { "Path", @"C:\Windows" } };

            red.NormalizeKey(environment);

            Assert.Equal(@"[UserProfile]\app\a.dll", ((Check)red.Items[0]).Key);
            // The Path entry also matches this key, yet the expected result uses SystemDrive.
            Assert.Equal(@"[SystemDrive]\Windows\b.dll", ((Check)red.Items[1]).Key);
            // Only Check keys are normalized; the AttackSurface key is left as it was.
            Assert.Equal(@"C:\Users\me\c.exe", ((AttackSurface)red.Items[2]).Key);
        }

        [Fact]
        public void CategoryHelpers()
        {
            AttackSurface surface = new AttackSurface();
            surface.SetCategoryEnum(AttackSurfaceCategory.RPCInterface);
            Target target = new Target();
            target.SetCategory(AttackSurfaceCategory.Clsid);

            Assert.Equal("RPCInterface", surface.Category);
            Assert.Equal(AttackSurfaceCategory.RPCInterface, surface.GetCategoryEnum());
            Assert.Equal(AttackSurfaceCategory.Clsid, target.GetCategory());
            // The lowercase "process" does not parse to Process, so the string match is
            // case-sensitive; a Target with no category also yields Unknown.
            Assert.Equal(AttackSurfaceCategory.Unknown, new AttackSurface { Category = "process" }.GetCategoryEnum());
            Assert.Equal(AttackSurfaceCategory.Unknown, new Target().GetCategory());

            // ToString shows the category alone when there is no key, "category: key" when both
            // are set, and the key alone when there is no category; the braces in "{0}" come
            // through literally.
            Assert.Equal("Clsid", target.ToString());
            target.Key = "{0}";
            Assert.Equal("Clsid: {0}", target.ToString());
            Assert.Equal("k", new Target { Key = "k" }.ToString());
        }

        [Fact]
        public void IdentityIgnoresOtherMembers()
        {
            // A Check's identity is its IssueClass, IssueType and Key; Result and Note differ
            // between these two, yet they are equal and hash alike.
            Check check = new Check { IssueClass = "c", IssueType = "t", Key = "k", Result = "PASS" };
            Check same = new Check { IssueClass = "c", IssueType = "t", Key = "k", Note = "n" };
            Assert.Equal(check, same);
            Assert.Equal(check.GetHashCode(), same.GetHashCode());
            // Swapping the class and type values makes the checks unequal, so each member is
            // compared in its own position.
            Assert.NotEqual(check, new Check { IssueClass = "t", IssueType = "c", Key = "k" });

            Target target = new Target { Category = "Binary", Key = "a" };
            Assert.Equal(target, new Target { Category = "Binary", Key = "a", Note = "n" });
            Assert.Equal(target.GetHashCode(), new Target { Category = "Binary", Key = "a" }.GetHashCode());
            Assert.NotEqual(target, new Target { Category = "Binary", Key = "b" });
            // A Target and an AttackSurface with the same category and key are not equal, so the
            // runtime type is part of identity.
            Assert.False(target.Equals(new AttackSurface { Category = "Binary", Key = "a" }));

            AttackSurface surface = new AttackSurface { Category = "Process", Key = "a", Description = "d" };
            Assert.Equal(surface, new AttackSurface { Category = "Process", Key = "a" });
            Assert.Equal(surface.GetHashCode(), new AttackSurface { Category = "Process", Key = "a" }.GetHashCode());
            Assert.NotEqual(surface, new AttackSurface { Category = "Registry", Key = "a" });
            Assert.False(surface.Equals(null));
        }
    }
}
