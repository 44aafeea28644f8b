<?xml version="1.0" encoding="UTF-8"?>
<tileset version="1.10" tiledversion="1.10.2" name="Tiles" tilewidth="32" tileheight="32" tilecount="5" columns="5">
 <tile id="0" type="Floor"/>
 <tile id="1" type="Wall"/>
 <tile id="2" type="Obstacle"/>
 <tile id="3" type="PlayerSpawnPoint"/>
 <tile id="4" type="MobSpawnPoint"/>
</tileset>
