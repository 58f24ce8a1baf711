create table Registry
(
	RegistryKey text not null primary key,
	Value text,
	Timestamp integer not null,
	UpdatedUtcTime datetime not null
);
