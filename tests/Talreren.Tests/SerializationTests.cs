/*
 * Checks GenericDeserializer and the model types directly, without running the app. It reads a
 * structure document into MetadataContainer and a data document into DataContainer, and
 * round-trips a DataContainer through its own Serialize. It also covers server error bodies, empty
 * bodies and WsModel lists. Several tests read warnings from the result's ServerError, which can
 * be filled even when a result is present.
 */
using System.Linq;
using System.Threading.Tasks;
using Talreren.App.Core.Model;
using Talreren.App.Core.Network;
using Talreren.App.Core.Serialization;
using Talreren.App.Core.WsModel;
using Xunit;

namespace Talreren.Tests
{
    public class SerializationTests
    {
        /// <summary>
        /// One client entity with a text field and an enum, a split layout, a creation form with a
        /// picklist, one shortcut in one category, a warning, a hash and a favourite limit.
        /// </summary>
        const string Structure = @"<?xml version=""1.0"" encoding=""utf-8""?>
<Root>
  <Entities>
    <Entity id=""client"" name=""Client"" plr=""Clients"" isGridView=""true"">
      <Def>
        <IDef id=""name"" name=""Name"" type=""text"" visible=""true""/>
        <IDef id=""status"" name=""Status"" type=""enum"">
          <Enumerations><Enumeration id=""A"">Active</Enumeration><Enumeration id=""I"">Inactive</Enumeration></Enumerations>
        </IDef>
      </Def>
    </Entity>
  </Entities>
  <Settings>
    <EntitySettings id=""client"" color=""blue"" icon=""Picto_Act"">
      <Labels><L>name</L></Labels>
      <Fields><F>status</F></Fields>
      <SplitLayout id=""A"" color=""green"" icon=""picto_act""/>
    </EntitySettings>
  </Settings>
  <Formulars>
    <Formular id=""client"" name=""create"" label=""New client"" type=""creation"">
      <Item id=""name"" type=""textbox"" label=""Name"" nullable=""false""/>
      <Item id=""kind"" type=""picklist"" label=""Kind""><Choices><Choice id=""p"">Prospect</Choice><Choice id=""o""/></Choices></Item>
    </Formular>
  </Formulars>
  <Portfolio><PEntity uid=""pf-clients"" category=""sales"" name=""Client"" plr=""Clients"" id=""client"" offline=""true""/></Portfolio>
  <CategoryPortfolio><CPEntity uid=""c1"" id=""sales"" name=""Sales"" color=""red""/></CategoryPortfolio>
  <Warnings><Warning>Old structure</Warning></Warnings>
  <Hash>h1</Hash>
  <MaximumFavoriteCount>5</MaximumFavoriteCount>
</Root>";

        [Fact]
        public async Task StructureDocumentFillsTheMetadata()
        {
            // The second argument is passed as a quoted string and the third names the content
            // type. The later bare parse passes null for the second.
            var result = await GenericDeserializer.Deserialize<MetadataContainer>(Structure, "\"e1\"", "text/xml");

            Assert.True(result.HasResult);
            var meta = result.Result;
            var client = meta.GetMetaEntityById("client");
            Assert.Equal("Clients", client.Plural);
            // Fields keep document order: name, then status.
            Assert.Equal(new[] { "name", "status" }, client.Fields.Select(x => x.Id));
            Assert.Equal("Inactive", client.GetField("status").Enumerations.Single(x => x.Key == "I").Value);
            var layout = meta.Layouts.Single();
            // The settings colour "blue" comes back as "BLUE", while icon "Picto_Act" comes back
            // as "picto_act".
            Assert.Equal("BLUE", layout.Color);
            Assert.Equal("picto_act", layout.Icon);
            // A form's UniqueId joins entity id and form name with a dot: "client" and "create"
            // give "client.create".
            Assert.Equal("client.create", meta.MetaForms.Single().UniqueId);
            Assert.Equal("pf-clients", meta.Shortcuts.Single().Uid);
            Assert.True(meta.Shortcuts.Single().IsOffline);
            Assert.Equal("Sales", meta.CategoryShortcuts.Single().Title);
            Assert.Equal(5, meta.MaximumFavoriteCount);
            // The structure's Warning text is reported as a server error alongside a successful
            // result.
            Assert.Equal("Old structure", result.ServerError.Errors.Single().Value);
            // A Choice with no text yields an empty string, not null.
            Assert.Equal(new[] { "Prospect", "" }, meta.MetaForms.Single().Items.Single(x => x.Id == "kind").Choices.Select(x => x.Value));
            meta.UpdateReferences2();
            // Once UpdateReferences2 has run, upper-case ids find the same entity and field.
            Assert.Same(client, meta.GetMetaEntityById("CLIENT"));
            Assert.Equal("status", client.GetField("STATUS").Id);

            // A layout given again takes its new splits.
            var repository = new TalrerenLayoutRepository();
            // Both AddLayout calls use id "client"; the single layout left afterwards reports the
            // second call's colour for split "A".
            repository.AddLayout("client").AddSplit("A", "green", "picto_act");
            repository.AddLayout("client").AddSplit("A", "red", "picto_fac");
            Assert.Equal("red", repository.Layouts.Single().GetColorAsString("A"));

            // A structure without settings or forms has none.
            var bare = (await GenericDeserializer.Deserialize<MetadataContainer>("<Root><Entities/></Root>", null, "text/xml")).Result;
            Assert.Empty(bare.Layouts);
            Assert.Empty(bare.MetaForms);
        }

        [Fact]
        public async Task DataDocumentKeepsEntitiesAndTreeInDocumentOrder()
        {
            const string data = @"<?xml version=""1.0"" encoding=""utf-8""?>
<Root version=""1.0""><Entities>
<Entity id=""client""><Form id=""17"" uid=""client.17"" groupID=""A""><DLForm><URL>/d/17.pdf</URL><FileName>c.pdf</FileName><FileSize>52344</FileSize><MimeType>application/pdf</MimeType><IsDisabled>True</IsDisabled></DLForm><MindMapForm/><IsFavorite>True</IsFavorite><DisplayFavorite>False</DisplayFavorite><GeolocForm><Lng>2.35</Lng><Lat>48.85</Lat></GeolocForm><I id=""name"">ACME</I></Form></Entity>
<Entity id=""task""><Form id=""58"" uid=""task.58""><IsFavorite>False</IsFavorite><DisplayFavorite>True</DisplayFavorite><I id=""title"">Call</I></Form></Entity>
</Entities>
<Nodes><Node id=""17"" uid=""client.17"" entityId=""client"">
  <Node group=""true"" entityId=""task"" label=""Tasks"" integrated=""true""><Node id=""58"" uid=""task.58"" entityId=""task""/></Node>
  <Node group=""true"" entityId=""invoice"" label=""Invoices"" disabled=""true""/>
  <Node group=""true"" entityId=""doc"" label=""Docs"" errorMessage=""Source unavailable""/>
</Node></Nodes>
<Errors><Error>Some data could not be loaded</Error></Errors></Root>";

            var result = await GenericDeserializer.Deserialize<DataContainer>(data, null, "text/xml");

            var container = result.Result;
            // RootUid comes from the outermost Node, not from the Entities section.
            Assert.Equal("client.17", container.RootUid);
            var acme = container.GetEntityByUid("client.17");
            // Uid lookup ignores case: "CLIENT.17" finds the same object.
            Assert.Same(acme, container.GetEntityByUid("CLIENT.17"));
            Assert.Equal("A", acme.SplitId);
            Assert.True(acme.Document.IsDisabled);
            Assert.Equal(52344, acme.Document.FileSize);
            // The empty MindMapForm element is enough to set HasMindmap.
            Assert.True(acme.HasMindmap && acme.IsFavorite && !acme.EnableOffline);
            Assert.Equal(48.85, acme.Geolocation.Lat);
            Assert.Equal("ACME", acme.GetFieldValue("NAME"));
            // Logic node indexes run depth-first in document order: 1 is the Tasks group, 2 its
            // task child, 3 Invoices and 4 Docs.
            Assert.Equal("Tasks", container.GetLogicNode(1).Label);
            Assert.Same(container.GetEntityByUid("task.58"), container.GetLogicNode(2).Entity);
            Assert.True(container.GetLogicNode(3).IsDisabled);
            Assert.True(container.GetLogicNode(4).HasError);
            Assert.Equal("Some data could not be loaded", result.ServerError.Errors.Single().Value);
        }

        [Fact]
        public async Task ClientOwnCacheDocumentReadsBack()
        {
            var entity = new Entity { Id = "1", Uid = "u.1", MetaEntityId = "m", SplitId = "S" };
            entity.AddFieldValue("f", "é & <b>");
            // The value mixes an accent, an ampersand and markup, so the round trip proves they
            // are escaped and read back unchanged.
            var xml = new DataContainer { Entities = { entity } }.Serialize("text/xml");

            var back = (await GenericDeserializer.Deserialize<DataContainer>(xml, null, "text/xml")).Result;

            var read = back.GetEntityById("1");
            Assert.Equal("S", read.SplitId);
            Assert.Equal("é & <b>", read.GetFieldValue("f"));
            // The serialized container had no nodes, so none is read back.
            Assert.Null(back.RootNode);
        }

        [Fact]
        public void ErrorBodyGivesServerErrorAndNonXmlBodyIsKeptAsMessage()
        {
            var error = GenericDeserializer.DeserializeError<LoginResponse>(
                "<ErrorResponse><Errors><Error><Key>AUTH</Key><Value>Invalid login</Value></Error></Errors></ErrorResponse>", "text/xml");
            Assert.False(error.IsSuccess);
            Assert.Equal(ErrorType.SERVER, error.ErrorType);
            Assert.Equal("Invalid login", error.ServerError.Errors.Single().Value);

            // A body that is not valid XML is not rejected: it becomes the single error value,
            // unchanged.
            var html = GenericDeserializer.DeserializeError<LoginResponse>("<html>Bad gateway", "text/xml");
            Assert.Equal("<html>Bad gateway", html.ServerError.Errors.Single().Value);
        }

        [Fact]
        public async Task EmptyBodyIsAnEmptyResponseAndWsModelUsesXmlSerializer()
        {
            // An empty body still yields a non-null result object.
            Assert.NotNull((await GenericDeserializer.Deserialize<EmptyResponse>("", null, "text/xml")).Result);

            var favorites = await GenericDeserializer.Deserialize<ArrayOfFavorite>(
                "<ArrayOfFavorite><Favorite><Uid>b</Uid></Favorite><Favorite><Uid>a</Uid></Favorite></ArrayOfFavorite>", "e", "text/xml");
            // Uids keep document order, "b" before "a", and an empty list gives an empty array.
            Assert.Equal(new[] { "b", "a" }, favorites.Result.GetUidArray());
            Assert.Empty(new ArrayOfFavorite().GetUidArray());
        }
    }
}
