-- The 2.0 database, before 2.1 added headerTpl and goodsTpl to store.
create table configs ( key text primary key , val text );
create table store ( id integer primary key , api text , name text , keywords text , autoPutOn text , sendEmail text );
create table items ( id integer primary key , number text , pwd text , store_id integer , order_id text );
create table orders ( id integer primary key , src text , order_id text , subject text , status text , item_id integer , message text , finish_time text );
