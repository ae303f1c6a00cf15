-- Seed for the SQL Server stand-in: the UCServer database of the installed server in its plainest
-- form, with the tables and Settings XML that UC Export reads. replace(hex(zeroblob(N)), '0', 'x')
-- makes a run of 2N x's, for values past the export's column sizes.
CREATE TABLE [Tenant] ([Id] INTEGER PRIMARY KEY, [Name] TEXT NOT NULL, [ShortName] TEXT NOT NULL);
CREATE TABLE [Company] ([Id] INTEGER PRIMARY KEY, [TenantId] INTEGER REFERENCES [Tenant] ([Id]), [Settings] TEXT NOT NULL);
INSERT INTO [Tenant] ([Id], [Name], [ShortName]) VALUES (1, 'North Branch', 'NB'), (2, '', 'SB');
INSERT INTO [Company] ([Id], [TenantId], [Settings]) VALUES
(1, 1, '<Settings><Type>Wholesaler</Type><Contact>Ann O''Brien</Contact><Company>O''Brien &amp; Sons</Company><Telephone><Phone1>0113 496 0001</Phone1><Phone2>0113 496 0002</Phone2><Phone3>07700 900001</Phone3></Telephone><Address><Main><Street>1 Mill Lane</Street><Town>Leeds</Town><PostalCode>LS1 4AB</PostalCode></Main></Address><Website>obrien.example</Website><Email>ann@obrien.example</Email><Notes>Deliveries on Mondays.</Notes></Settings>'),
(2, 2, '<Settings><Type>Manufacturer</Type><Contact>Raj Patel</Contact><Company>' || replace(hex(zeroblob(150)), '0', 'P') || '</Company><Address><Main><Town>Derby</Town></Main></Address><Notes>' || replace(hex(zeroblob(2500)), '0', 'n') || '</Notes></Settings>'),
(3, NULL, '<Settings><Type>Customer</Type><Contact>Li Wei</Contact><Telephone><Phone1>020 7946 0000</Phone1></Telephone></Settings>');
